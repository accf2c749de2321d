using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Rimply.Multithreading
{
    /// <summary>
    /// A fixed set of background worker threads running queued jobs in the order they were added.
    /// Callers count their own jobs; an exception in a job is logged and the worker goes on.
    /// </summary>
    public class ThreadPool
    {
        public static ThreadPool instance;

        private BlockingCollection<Action> jobs;
        private Thread[] workers;
        private volatile bool ended;

        private ThreadPool(int threads)
        {
            jobs = new BlockingCollection<Action>();
            workers = new Thread[threads];
            for (int i = 0; i < threads; i++)
            {
                workers[i] = new Thread(work);
                workers[i].IsBackground = true;
                workers[i].Name = "ThreadPool worker " + i;
                workers[i].Start();
            }
        }

        /// <summary>
        /// Creates the shared pool with the given number of worker threads.
        /// </summary>
        public static void Initialize(int threads)
        {
            instance = new ThreadPool(threads);
        }

        public void AddJob(Action job)
        {
            jobs.Add(job);
        }

        /// <summary>
        /// Stops the workers: a job already running finishes, queued jobs are dropped.
        /// </summary>
        public void End()
        {
            ended = true;
            jobs.CompleteAdding();
        }

        private void work()
        {
            foreach (Action job in jobs.GetConsumingEnumerable())
            {
                if (ended)
                {
                    return;
                }
                try
                {
                    job();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
