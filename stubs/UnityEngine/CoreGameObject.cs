// Stand-in for UnityEngine (the Unity engine): GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> allObjects = new List<GameObject>();

        [NoClone] internal List<Component> m_Components = new List<Component>();
        [NoClone] internal Transform m_Transform;
        [NoClone] internal SceneManagement.SceneData m_Scene;
        [NoClone] internal bool m_IsAsset;
        internal bool m_ActiveSelf = true;
        internal int m_Layer;

        internal GameObject(bool bare)
        {
        }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = SceneManagement.SceneManager.activeSceneData;
            register(this);
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform))
                {
                    AddComponent(t);
                }
            }
        }

        internal static GameObject CreateAsset(string name)
        {
            GameObject go = new GameObject(true);
            go.m_Name = name;
            go.m_IsAsset = true;
            go.m_Transform = new Transform();
            go.m_Transform.m_GameObject = go;
            go.m_Components.Add(go.m_Transform);
            return go;
        }

        internal static void register(GameObject go)
        {
            allObjects.Add(go);
        }

        internal static List<GameObject> liveObjects()
        {
            allObjects.RemoveAll(g => g.m_Destroyed);
            return new List<GameObject>(allObjects);
        }

        internal static void clearAll()
        {
            allObjects.Clear();
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return m_Layer; }
            // Any int is stored; Unity accepts only 0 to 31 and logs an error otherwise.
            set { m_Layer = value; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_IsAsset || m_Destroyed)
                {
                    return false;
                }
                Transform p = m_Transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            Dictionary<GameObject, bool> before = EngineLoop.captureActive(this);
            m_ActiveSelf = value;
            EngineLoop.applyActiveChanges(before);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each RequireComponent is added here; Unity also adds its
                // second and third types.
                if (GetComponent(rc.m_Type0) == null)
                {
                    AddComponent(rc.m_Type0);
                }
            }
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform)
                {
                    return m_Transform;
                }
                return m_Transform.replaceWithRect();
            }
            Component c = (Component)CloneUtility.CreateInstance(componentType);
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !m_IsAsset)
            {
                EngineLoop.register(mb);
                if (activeInHierarchy)
                {
                    EngineLoop.activateBehaviour(mb);
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsAssignableFrom(c.GetType()))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            collectOwn(typeof(T), list);
            return list.ToArray();
        }

        void collectOwn<T>(Type type, List<T> list)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsAssignableFrom(c.GetType()))
                {
                    list.Add((T)(object)c);
                }
            }
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            collectChildren(typeof(T), includeInactive, list);
            return list.ToArray();
        }

        void collectChildren<T>(Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            collectOwn(type, list);
            foreach (Transform child in m_Transform.m_Children)
            {
                child.gameObject.collectChildren(type, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string path = name.StartsWith("/") ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in allObjects)
            {
                if (slash < 0)
                {
                    if (go.m_Name == path && go.activeInHierarchy)
                    {
                        return go;
                    }
                    continue;
                }
                if ((name.StartsWith("/") && go.m_Transform.m_Parent != null) || go.m_Name != rootName || !go.activeInHierarchy)
                {
                    continue;
                }
                Transform t = go.m_Transform.Find(path.Substring(slash + 1));
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        internal override void destroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            collectTree(this, tree);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed)
                    {
                        EngineLoop.behaviourGone(mb);
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
                go.m_Destroyed = true;
            }
            Transform p = m_Transform.m_Parent;
            if (p != null)
            {
                p.m_Children.Remove(m_Transform);
                m_Transform.m_Parent = null;
            }
        }

        internal static void collectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                collectTree(child.gameObject, list);
            }
        }
    }
}
