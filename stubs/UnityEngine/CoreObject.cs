// Stand-in for UnityEngine (the Unity engine): Object, instantiation and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NoCloneAttribute : Attribute
    {
    }

    public class Object
    {
        static int nextInstanceID = 1;

        [NoClone] internal int m_InstanceID;
        [NoClone] internal bool m_Destroyed;
        [NoClone] internal bool m_PendingDestroy;
        internal string m_Name = "";

        public Object()
        {
            m_InstanceID = nextInstanceID++;
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool isNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = isNull(a);
            bool bn = isNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !isNull(o);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return m_Destroyed;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return CloneUtility.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return CloneUtility.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneUtility.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)CloneUtility.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)CloneUtility.Clone(original, parent, true, position, rotation);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            if (isNull(obj) || obj.m_PendingDestroy)
            {
                return;
            }
            obj.m_PendingDestroy = true;
            EngineLoop.pendingDestroys.Add(obj);
        }

        public static void Destroy(Object obj, float t)
        {
            if (t <= 0f)
            {
                Destroy(obj);
                return;
            }
            EngineLoop.delayedDestroys.Add(new KeyValuePair<Object, double>(obj, EngineLoop.timeNow + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (isNull(obj))
            {
                return;
            }
            obj.destroyNow();
        }

        internal virtual void destroyNow()
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                // The root of the target's hierarchy is moved even when the target sits below that
                // root, whereas Unity only honours this call for root GameObjects or components on
                // them.
                go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.dontDestroyOnLoadScene;
            }
        }
    }

    /// <summary>
    /// Deep copy of objects and GameObject hierarchies for Object.Instantiate.
    /// </summary>
    internal static class CloneUtility
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] GetFields(Type type)
        {
            FieldInfo[] fields;
            if (fieldCache.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NoCloneAttribute), false))
                    {
                        continue;
                    }
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject;
            if (sourceGo == null && original is Component)
            {
                sourceGo = ((Component)original).gameObject;
            }
            if (sourceGo == null)
            {
                Object copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>();
            List<GameObject> sources = new List<GameObject>();
            GameObject.collectTree(sourceGo, sources);
            foreach (GameObject src in sources)
            {
                GameObject dst = new GameObject(true);
                dst.m_Name = src.m_Name;
                dst.m_ActiveSelf = src.m_ActiveSelf;
                dst.m_Layer = src.m_Layer;
                map[src] = dst;
                foreach (Component c in src.m_Components)
                {
                    if (c.m_Destroyed)
                    {
                        continue;
                    }
                    Component nc = (Component)CreateInstance(c.GetType());
                    nc.m_GameObject = dst;
                    dst.m_Components.Add(nc);
                    if (nc is Transform)
                    {
                        dst.m_Transform = (Transform)nc;
                    }
                    map[c] = nc;
                }
            }
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            // hierarchy
            foreach (GameObject src in sources)
            {
                Transform st = src.transform;
                Transform dt = ((GameObject)map[src]).transform;
                dt.m_LocalPosition = st.m_LocalPosition;
                dt.m_LocalRotation = st.m_LocalRotation;
                dt.m_LocalScale = st.m_LocalScale;
                foreach (Transform child in st.m_Children)
                {
                    Transform dc = (Transform)map[child];
                    dc.m_Parent = dt;
                    dt.m_Children.Add(dc);
                }
            }
            GameObject root = (GameObject)map[sourceGo];
            root.m_Name = sourceGo.m_Name + "(Clone)";
            Transform rt = root.transform;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
            }
            if (setPose)
            {
                rt.position = position;
                rt.rotation = rotation;
            }
            else if (parent == null)
            {
                rt.position = sourceGo.transform.position;
                rt.rotation = sourceGo.transform.rotation;
            }
            root.m_Scene = parent != null ? parent.root.gameObject.m_Scene : SceneManagement.SceneManager.activeSceneData;
            foreach (GameObject src in sources)
            {
                GameObject dst = (GameObject)map[src];
                GameObject.register(dst);
                foreach (Component c in dst.m_Components)
                {
                    if (c is MonoBehaviour)
                    {
                        EngineLoop.register((MonoBehaviour)c);
                    }
                }
            }
            EngineLoop.activateTree(root);
            return (Object)map[original];
        }

        internal static object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Every instance field of the type and its bases is copied except those marked NoClone,
        /// including private fields without SerializeField, unlike Unity, whose Instantiate copies
        /// only serialized fields and leaves the others at their initial values.
        /// </summary>
        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in GetFields(from.GetType()))
            {
                f.SetValue(to, copyValue(f.GetValue(from), map));
            }
        }

        static object copyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array a = (Array)value;
                if (a.Rank != 1)
                {
                    return a.Clone();
                }
                Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(copyElement(a.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(copyElement(item, map));
                }
                return list;
            }
            // Values that are neither Objects, one-dimensional arrays nor Lists, such as plain
            // class instances and dictionaries, end up shared by reference between source and
            // clone, whereas Unity gives each clone its own copy of serializable class fields.
            return value;
        }

        static object copyElement(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (value is Object && map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only the one-type constructor is given and only m_Type0 exists, whereas Unity's
        /// RequireComponent also takes two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
