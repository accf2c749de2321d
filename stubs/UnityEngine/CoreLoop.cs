// Stand-in for UnityEngine (the Unity engine): the player loop (EngineLoop, not in Unity) that drives MonoBehaviour messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Drives frames: Start, FixedUpdate, Update, coroutines, LateUpdate and the end of the frame. The player and the tests call it.
    /// </summary>
    public static class EngineLoop
    {
        public static bool quitRequested;

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static double timeNow
        {
            get { return Time.m_Time; }
        }

        public static void Frame()
        {
            if (quitRequested)
            {
                return;
            }
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            runStarts();
            while (Time.fixedDeltaTime > 0f && Time.m_FixedTime + Time.fixedDeltaTime <= Time.m_Time + 1e-6)
            {
                Time.m_FixedTime += Time.fixedDeltaTime;
                Time.m_InFixed = true;
                callAll("FixedUpdate");
                Time.m_InFixed = false;
            }
            runStarts();
            callAll("Update");
            for (int i = delayedDestroys.Count - 1; i >= 0; i--)
            {
                if (delayedDestroys[i].Value <= Time.m_Time)
                {
                    Object.Destroy(delayedDestroys[i].Key);
                    delayedDestroys.RemoveAt(i);
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && ownerAlive(c) && ready(c))
                {
                    step(c);
                }
            }
            callAll("LateUpdate");
            processDestroys();
            SceneManagement.SceneManager.processLoads();
            processDestroys();
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(b => b.m_Destroyed);
            Debug.flushQueue();
            Screen.applyPending();
            Time.advance();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.liveObjects())
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            GameObject.clearAll();
            behaviours.Clear();
            pendingDestroys.Clear();
            delayedDestroys.Clear();
            coroutines.Clear();
            SceneManagement.SceneManager.reset();
            Time.reset();
            Input.reset();
            Resources.reset();
            Application.reset();
            Debug.reset();
            quitRequested = false;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        static void processDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] list = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object o in list)
                {
                    o.m_PendingDestroy = false;
                    if (!o.m_Destroyed)
                    {
                        o.destroyNow();
                    }
                }
            }
        }

        // ---- behaviours ----

        internal static void register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
        }

        static bool runnable(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
        }

        static void runStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.m_Started && mb.m_Awoken && runnable(mb))
                {
                    mb.m_Started = true;
                    IEnumerator routine = callMessage(mb, "Start") as IEnumerator;
                    if (routine != null)
                    {
                        startCoroutine(mb, routine);
                    }
                }
            }
        }

        static void callAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.m_Started && runnable(mb))
                {
                    callMessage(mb, message);
                }
            }
        }

        internal static void callApplicationQuit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.m_Destroyed)
                {
                    callMessage(mb, "OnApplicationQuit");
                }
            }
        }

        internal static void activateBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                callMessage(mb, "Awake");
            }
            if (!mb.m_OnEnableCalled && runnable(mb))
            {
                mb.m_OnEnableCalled = true;
                callMessage(mb, "OnEnable");
            }
        }

        static void deactivateBehaviour(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                callMessage(mb, "OnDisable");
            }
        }

        internal static void enabledChanged(MonoBehaviour mb, bool value)
        {
            if (value)
            {
                activateBehaviour(mb);
            }
            else
            {
                deactivateBehaviour(mb);
            }
        }

        internal static void behaviourGone(MonoBehaviour mb)
        {
            deactivateBehaviour(mb);
            if (mb.m_Awoken)
            {
                callMessage(mb, "OnDestroy");
            }
            stopCoroutines(mb, c => true);
            mb.m_Destroyed = true;
        }

        internal static void activateTree(GameObject root)
        {
            if (!root.activeInHierarchy)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            GameObject.collectTree(root, tree);
            foreach (GameObject go in tree)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed)
                    {
                        activateBehaviour(mb);
                    }
                }
            }
        }

        internal static Dictionary<GameObject, bool> captureActive(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            GameObject.collectTree(root, tree);
            Dictionary<GameObject, bool> states = new Dictionary<GameObject, bool>();
            foreach (GameObject go in tree)
            {
                states[go] = go.activeInHierarchy;
            }
            return states;
        }

        internal static void applyActiveChanges(Dictionary<GameObject, bool> before)
        {
            foreach (KeyValuePair<GameObject, bool> pair in before)
            {
                GameObject go = pair.Key;
                if (go.m_Destroyed || go.activeInHierarchy == pair.Value)
                {
                    continue;
                }
                bool now = go.activeInHierarchy;
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_Destroyed)
                    {
                        continue;
                    }
                    if (now)
                    {
                        activateBehaviour(mb);
                    }
                    else
                    {
                        deactivateBehaviour(mb);
                        stopCoroutines(mb, co => true);
                    }
                }
            }
        }

        // ---- messages ----

        internal static object callMessage(MonoBehaviour mb, string name)
        {
            MethodInfo method = findMessage(mb.GetType(), name);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static MethodInfo findMessage(Type type, string name)
        {
            Dictionary<string, MethodInfo> methods;
            if (!messageCache.TryGetValue(type, out methods))
            {
                methods = new Dictionary<string, MethodInfo>();
                messageCache[type] = methods;
            }
            MethodInfo method;
            if (methods.TryGetValue(name, out method))
            {
                return method;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    break;
                }
            }
            methods[name] = method;
            return method;
        }

        // ---- coroutines ----

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.root = routine;
            c.stack.Push(routine);
            coroutines.Add(c);
            step(c);
            return c;
        }

        internal static void stopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines)
            {
                if (!c.done && ReferenceEquals(c.owner, owner) && match(c))
                {
                    c.done = true;
                }
            }
        }

        static bool ownerAlive(Coroutine c)
        {
            if (c.owner.m_Destroyed || !c.owner.m_GameObject.activeInHierarchy)
            {
                c.done = true;
                return false;
            }
            return true;
        }

        static bool ready(Coroutine c)
        {
            object wait = c.wait;
            if (wait is Coroutine)
            {
                return ((Coroutine)wait).done;
            }
            if (c.stepFrame >= Time.frameCount)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.m_Time + 1e-6 >= c.waitUntil;
            }
            if (wait is AsyncOperation)
            {
                return ((AsyncOperation)wait).isDone;
            }
            return true;
        }

        static void step(Coroutine c)
        {
            c.stepFrame = Time.frameCount;
            c.wait = null;
            while (c.stack.Count > 0)
            {
                IEnumerator e = c.stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (Exception ex)
                {
                    c.done = true;
                    Debug.LogException(ex);
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is Coroutine && ((Coroutine)y).done)
                {
                    continue;
                }
                if (y is WaitForSeconds)
                {
                    c.waitUntil = Time.m_Time + ((WaitForSeconds)y).m_Seconds;
                }
                c.wait = y;
                return;
            }
            c.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double waitUntil;
        internal int stepFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitTime;
        double waitUntil = -1;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0)
                {
                    // Measured on the simulated unscaled clock, which advances 1/60 s per frame,
                    // so a 0.5 s wait ends after about 30 frames; Unity uses real time.
                    waitUntil = Time.m_UnscaledTime + waitTime;
                }
                bool wait = Time.m_UnscaledTime + 1e-6 < waitUntil;
                if (!wait)
                {
                    waitUntil = -1;
                }
                return wait;
            }
        }
    }

    /// <summary>
    /// Unity's class also has allowSceneActivation, priority and a completed event; here only the
    /// done flag and progress are kept.
    /// </summary>
    public class AsyncOperation
    {
        internal bool m_IsDone;
        internal float m_Progress;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_Progress; }
        }
    }
}
