// Stand-in for UnityEngine.SceneManagement (the Unity engine): scenes and scene loading.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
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

        public int buildIndex
        {
            get { return data != null ? data.buildIndex : -1; }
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

        internal static SceneData activeSceneData = new SceneData { name = "Startup", buildIndex = 0 };
        internal static readonly SceneData dontDestroyOnLoadScene = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
        static readonly List<string> sceneNames = new List<string> { "Startup" };
        static readonly List<PendingLoad> pending = new List<PendingLoad>();

        public static Scene GetActiveScene()
        {
            return new Scene(activeSceneData);
        }

        public static void LoadScene(string sceneName)
        {
            queue(sceneName, Time.frameCount - 1);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(nameOf(sceneBuildIndex));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return queue(sceneName, Time.frameCount);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(nameOf(sceneBuildIndex));
        }

        static string nameOf(int index)
        {
            return index < sceneNames.Count ? sceneNames[index] : "Scene" + index;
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
                int index = sceneNames.IndexOf(load.name);
                if (index < 0)
                {
                    sceneNames.Add(load.name);
                    index = sceneNames.Count - 1;
                }
                activeSceneData = new SceneData { name = load.name, buildIndex = index };
                load.operation.m_Progress = 1f;
                load.operation.m_IsDone = true;
            }
        }

        internal static void reset()
        {
            pending.Clear();
            sceneNames.Clear();
            sceneNames.Add("Startup");
            activeSceneData = new SceneData { name = "Startup", buildIndex = 0 };
        }
    }
}
