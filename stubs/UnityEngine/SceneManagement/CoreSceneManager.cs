// Stand-in for UnityEngine.SceneManagement (the Unity engine): scenes and scene loading.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public string name;
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name
        {
            get { return data != null ? data.name : null; }
        }
    }

    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public string name;
            public int requestFrame;
            public AsyncOperation operation;
        }

        internal static SceneData activeSceneData = new SceneData { name = "Startup" };
        internal static readonly SceneData dontDestroyOnLoadScene = new SceneData { name = "DontDestroyOnLoad" };
        static readonly List<PendingLoad> pending = new List<PendingLoad>();

        public static Scene GetActiveScene()
        {
            return new Scene(activeSceneData);
        }

        /// <summary>
        /// Any scene name is accepted here; Unity refuses a scene missing from the build settings
        /// with an error.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            queue(sceneName, Time.frameCount - 1);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return queue(sceneName, Time.frameCount);
        }

        static AsyncOperation queue(string sceneName, int frame)
        {
            PendingLoad load = new PendingLoad { name = sceneName, requestFrame = frame, operation = new AsyncOperation() };
            pending.Add(load);
            return load.operation;
        }

        internal static void processLoads()
        {
            foreach (PendingLoad load in pending.ToArray())
            {
                if (load.requestFrame >= Time.frameCount)
                {
                    continue;
                }
                pending.Remove(load);
                foreach (GameObject go in GameObject.liveObjects())
                {
                    if (go.m_Transform.m_Parent == null && go.m_Scene != dontDestroyOnLoadScene && !go.m_Destroyed)
                    {
                        go.destroyNow();
                    }
                }
                activeSceneData = new SceneData { name = load.name };
                // Progress jumps straight to 1 in one step; Unity raises it gradually over the
                // load.
                load.operation.m_Progress = 1f;
                load.operation.m_IsDone = true;
            }
        }

        internal static void reset()
        {
            pending.Clear();
            activeSceneData = new SceneData { name = "Startup" };
        }
    }
}
