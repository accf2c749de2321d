/*
 * Exercises the multithreading pool on its own and through the item loaders. Queued jobs must all
 * run off the main thread while a throwing job is only logged. A second ItemDatabase must leave
 * the pool able to serve a fresh item load.
 */
using System.Collections.Generic;
using System.Threading;
using ThreadPool = Rimply.Multithreading.ThreadPool;
using UnityEngine;
using Xunit;

public class ThreadPoolTests : GameTest
{
    [Fact]
    public void QueuedJobsRunOnWorkersAndAThrowingJobIsLoggedWithoutStoppingThem()
    {
        ThreadPool.Initialize(4);
        object locker = new object();
        int jobCount = 0;
        List<int> done = new List<int>();
        List<string> logged = new List<string>();
        // The threaded log event can fire on worker threads, so entries are added under a lock;
        // type plus condition gives the "Exception InvalidOperationException: bad file" form
        // asserted below.
        Application.logMessageReceivedThreaded += (condition, stackTrace, type) => { lock (logged) logged.Add(type + " " + condition); };
        int mainThread = Thread.CurrentThread.ManagedThreadId;
        bool offMainThread = true;

        // Counted as the loaders count: up under the lock before AddJob, down by the job itself.
        ThreadPool.instance.AddJob(() => { throw new System.InvalidOperationException("bad file"); });
        for (int i = 0; i < 20; i++)
        {
            // Each lambda gets its own copy, since a for loop shares one variable across all
            // iterations.
            int index = i;
            lock (locker)
                jobCount++;
            ThreadPool.instance.AddJob(() =>
            {
                lock (locker)
                {
                    offMainThread &= Thread.CurrentThread.ManagedThreadId != mainThread;
                    done.Add(index);
                    jobCount--;
                }
            });
        }

        // Waits up to five seconds for both the counter and the logged exception; the result is
        // ignored, so a timeout shows up in the assertions below.
        SpinWait.SpinUntil(() => { lock (locker) lock (logged) return jobCount == 0 && logged.Count > 0; }, 5000);
        ThreadPool.instance.End();

        Assert.Equal(0, jobCount);
        Assert.Equal(20, done.Count);
        Assert.True(offMainThread);
        lock (logged)
            Assert.Contains("Exception InvalidOperationException: bad file", logged);
    }

    [Fact]
    public void ADuplicateItemDatabaseLeavesThePoolRunningForTheLoaders()
    {
        Boot();
        new GameObject("ItemDatabase", typeof(ItemDatabase));
        EngineLoop.Frame();
        int loaded = ItemDatabase.instance.itemsLoaded;

        // Restarts the load on the current instance: with 40 items loaded at boot, the wait below
        // needs 80, which requires the pool's loader jobs to run again.
        ItemDatabase.instance.StartCoroutine(ItemDatabase.instance.InitializeItems());

        // The counters add up over loads: every item is loaded a second time.
        Assert.True(SpinWait.SpinUntil(() => ItemDatabase.instance.itemsLoaded == 2 * loaded, 10000));
    }
}
