// Stand-in for UnityEngine (the Unity engine): Application, Debug and Time.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>
        /// Both start at the working directory and can be set; in Unity they are read-only and
        /// point to the game's data and per-user folders.
        /// </summary>
        public static string dataPath { get; set; } = Environment.CurrentDirectory;
        public static string persistentDataPath { get; set; } = Environment.CurrentDirectory;

        public static string version
        {
            // A fixed string; Unity gives the project's version setting.
            get { return "1.0"; }
        }

        public static bool isEditor
        {
            // Always false; Unity gives true inside the Editor.
            get { return false; }
        }

        public static bool isFocused
        {
            // Always true; Unity reports whether the player has focus.
            get { return true; }
        }

        public static void Quit()
        {
            // Unity ends the player; here a flag is set that makes EngineLoop.Frame return at
            // once, and OnApplicationQuit runs straight away on each behaviour not destroyed.
            if (EngineLoop.quitRequested)
            {
                return;
            }
            EngineLoop.quitRequested = true;
            EngineLoop.callApplicationQuit();
        }

        internal static void raiseThreaded(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceivedThreaded;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        internal static void raiseMain(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        internal static void reset()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
        }
    }

    public static class Debug
    {
        struct Entry
        {
            public string condition;
            public string stackTrace;
            public LogType type;
        }

        static readonly List<Entry> queue = new List<Entry>();

        public static void Log(object message)
        {
            write(text(message), LogType.Log, null);
        }

        public static void LogWarning(object message)
        {
            write(text(message), LogType.Warning, null);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            write(string.Format(format, args), LogType.Warning, null);
        }

        public static void LogError(object message)
        {
            write(text(message), LogType.Error, null);
        }

        public static void LogException(Exception exception)
        {
            write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
        }

        static string text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        static void write(string condition, LogType type, string stackTrace)
        {
            if (stackTrace == null)
            {
                stackTrace = new System.Diagnostics.StackTrace(2, false).ToString();
            }
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.Out.WriteLine(prefix + condition + (type == LogType.Exception ? Environment.NewLine + stackTrace : ""));
            Application.raiseThreaded(condition, stackTrace, type);
            if (Thread.CurrentThread.ManagedThreadId == EngineLoop.mainThreadId)
            {
                Application.raiseMain(condition, stackTrace, type);
            }
            else
            {
                lock (queue)
                {
                    queue.Add(new Entry { condition = condition, stackTrace = stackTrace, type = type });
                }
            }
        }

        internal static void flushQueue()
        {
            Entry[] entries;
            lock (queue)
            {
                entries = queue.ToArray();
                queue.Clear();
            }
            foreach (Entry e in entries)
            {
                Application.raiseMain(e.condition, e.stackTrace, e.type);
            }
        }

        internal static void reset()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }

    public static class Time
    {
        const float frameSeconds = 1f / 60f;

        internal static double m_Time;
        internal static double m_UnscaledTime;
        internal static double m_FixedTime;
        internal static float m_DeltaTime = frameSeconds;
        internal static float m_UnscaledDeltaTime = frameSeconds;
        internal static bool m_InFixed;
        static int m_FrameCount;

        public static float time
        {
            get { return (float)(m_InFixed ? m_FixedTime : m_Time); }
        }

        public static float deltaTime
        {
            get { return m_InFixed ? fixedDeltaTime : m_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return (float)m_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return m_InFixed ? fixedUnscaledDeltaTime : m_UnscaledDeltaTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedUnscaledDeltaTime
        {
            get { return timeScale == 0f ? fixedDeltaTime : fixedDeltaTime / timeScale; }
        }

        public static float fixedTime
        {
            get { return (float)m_FixedTime; }
        }

        public static float timeScale { get; set; } = 1f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float realtimeSinceStartup
        {
            get { return (float)m_UnscaledTime; }
        }

        public static int frameCount
        {
            get { return m_FrameCount; }
        }

        internal static void advance()
        {
            m_UnscaledDeltaTime = frameSeconds;
            // Each frame is a fixed 1/60 s of simulated time, not the measured real time Unity
            // uses; at timeScale 0.5 deltaTime is about 0.0083.
            m_DeltaTime = Math.Min(frameSeconds, maximumDeltaTime) * timeScale;
            m_UnscaledTime += m_UnscaledDeltaTime;
            m_Time += m_DeltaTime;
            m_FrameCount++;
        }

        internal static void reset()
        {
            m_Time = 0;
            m_UnscaledTime = 0;
            m_FixedTime = 0;
            m_DeltaTime = frameSeconds;
            m_UnscaledDeltaTime = frameSeconds;
            m_InFixed = false;
            m_FrameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            maximumDeltaTime = 1f / 3f;
        }
    }
}
