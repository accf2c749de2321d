// Stand-in for UnityEngine (the Unity engine): Resources (reads the Resources folder beside the running assembly) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public TextAsset()
        {
        }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
    }

    /// <summary>
    /// Untyped loads pick the asset type from the file extension (.prefab GameObject, .mat Material, .ogg AudioClip,
    /// anything else TextAsset). A .prefab file may list one component type name per line; the blank GameObject gets
    /// those components.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static string root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = findFile(path);
            if (file == null)
            {
                return null;
            }
            return loadFile(file, systemTypeInstance);
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> result = new List<Object>();
            string dir = Path.Combine(root, path);
            if (Directory.Exists(dir))
            {
                List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    Object o = loadFile(file, systemTypeInstance);
                    if (o != null)
                    {
                        result.Add(o);
                    }
                }
            }
            return result.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // No asset is freed, and the operation comes back already done, unlike Unity, which
            // unloads assets that nothing references.
            AsyncOperation op = new AsyncOperation();
            op.m_Progress = 1f;
            op.m_IsDone = true;
            return op;
        }

        internal static void reset()
        {
            cache.Clear();
        }

        static string findFile(string path)
        {
            string full = Path.Combine(root, path);
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            return fileNamed(files, name, StringComparison.Ordinal) ?? fileNamed(files, name, StringComparison.OrdinalIgnoreCase);
        }

        static string fileNamed(string[] files, string name, StringComparison comparison)
        {
            foreach (string file in files)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, comparison))
                {
                    return file;
                }
            }
            return null;
        }

        static Type typeFromExtension(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    return typeof(GameObject);
                case ".mat":
                    return typeof(Material);
                case ".ogg":
                    return typeof(AudioClip);
                default:
                    return typeof(TextAsset);
            }
        }

        static Object loadFile(string file, Type type)
        {
            Type own = typeFromExtension(file);
            if (type == typeof(Object) || type.IsAssignableFrom(own))
            {
                type = own;
            }
            string key = file + "|" + type.FullName;
            Object asset;
            if (cache.TryGetValue(key, out asset) && asset)
            {
                return asset;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset))
            {
                TextAsset text = new TextAsset();
                text.m_Bytes = File.ReadAllBytes(file);
                asset = text;
            }
            else if (type == typeof(GameObject))
            {
                GameObject go = GameObject.CreateAsset(name);
                foreach (string line in File.ReadAllLines(file))
                {
                    Type component = findType(line.Trim());
                    if (component != null && typeof(Component).IsAssignableFrom(component))
                    {
                        go.AddComponent(component);
                    }
                }
                asset = go;
            }
            else
            {
                // A requested type that the file's own type cannot be assigned to still gives a
                // new blank instance of that type, for example Load<Material> on a .txt file,
                // where Unity returns null.
                asset = (Object)Activator.CreateInstance(type);
            }
            asset.name = name;
            cache[key] = asset;
            return asset;
        }

        static Type findType(string name)
        {
            if (name.Length == 0)
            {
                return null;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
