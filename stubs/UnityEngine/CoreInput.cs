// Stand-in for UnityEngine (the Unity engine): input state, cursor, screen, quality settings and layers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97,
        D = 100,
        E = 101,
        J = 106,
        M = 109,
        P = 112,
        R = 114,
        S = 115,
        W = 119,
        Y = 121,
        Z = 122,
        RightArrow = 275,
        LeftArrow = 276,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        LeftControl = 306,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324
    }

    /// <summary>
    /// Holds the state a test or the player sets (SetKey, SetMouseButton, mousePosition, mouseScrollDelta).
    /// A press or release counts as "down"/"up" during the frame in which it was set (between frames: the next frame).
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                downFrame[key] = Time.frameCount;
            }
            else if (!pressed && held.Remove(key))
            {
                upFrame[key] = Time.frameCount;
            }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            SetKey(KeyCode.Mouse0 + button, pressed);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return downFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            int frame;
            return upFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        internal static void reset()
        {
            held.Clear();
            downFrame.Clear();
            upFrame.Clear();
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }

    /// <summary>
    /// Unity also has Confined, which this enum lacks.
    /// </summary>
    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        static readonly Resolution[] list =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; private set; } = true;
        static Resolution? pending;
        static bool pendingFullScreen;

        public static Resolution[] resolutions
        {
            // A fixed list of three entries; Unity lists the modes the display supports.
            get { return (Resolution[])list.Clone(); }
        }

        /// <summary>
        /// Takes effect when the current frame is finished, as in Unity.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            pending = new Resolution { width = width, height = height };
            pendingFullScreen = fullscreen;
        }

        internal static void applyPending()
        {
            if (pending.HasValue)
            {
                width = pending.Value.width;
                height = pending.Value.height;
                fullScreen = pendingFullScreen;
                pending = null;
            }
        }
    }

    /// <summary>
    /// Unity also has HardOnly between these, so All is 2 there but 1 here.
    /// </summary>
    public enum ShadowQuality
    {
        Disable,
        All
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>Built-in layers keep Unity's numbers; any other name gets the next free number from 8 on first use.</summary>
        public static int NameToLayer(string layerName)
        {
            lock (names)
            {
                int index = names.IndexOf(layerName);
                if (index >= 0)
                {
                    return index;
                }
                while (names.Count < 8)
                {
                    names.Add(null);
                }
                if (names.Count >= 32)
                {
                    return -1;
                }
                // Unity would give -1 for a name not defined in the project; here the name is
                // added, so the first new name gets 8, the next 9, and so on up to 31.
                names.Add(layerName);
                return names.Count - 1;
            }
        }
    }
}
