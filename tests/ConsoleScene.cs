using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the debug console objects each console variant finds under its own transform, as the
/// scene holds them.
/// </summary>
public static class ConsoleScene
{
    public static GameObject Add(Transform parent, string path, params Type[] types)
    {
        Transform at = parent;
        string[] names = path.Split('/');
        for (int i = 0; i < names.Length; i++)
        {
            Transform found = at.Find(names[i]);
            if (found == null)
            {
                Type[] t = i == names.Length - 1 ? types : new Type[0];
                Type[] all = new Type[t.Length + 1];
                all[0] = typeof(RectTransform);
                t.CopyTo(all, 1);
                found = new GameObject(names[i], all).transform;
                found.SetParent(at, false);
            }
            at = found;
        }
        return at.gameObject;
    }

    /// <summary>
    /// Adds the console last so its Awake finds its objects, then runs the frame it was made in.
    /// </summary>
    static T start<T>(GameObject root) where T : MonoBehaviour
    {
        T console = root.AddComponent<T>();
        EngineLoop.Frame();
        return console;
    }

    public static TextMeshProUGUI Text(GameObject root, string path)
    {
        return root.transform.Find(path).GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// DebugConsoleControl under a canvas that also holds the FPS and Game Version objects
    /// hide_debug turns off. The log window is 600 by 100: six rows are drawn in it.
    /// </summary>
    public static DebugConsoleControl Console()
    {
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        Add(canvas.transform, "FPS");
        Add(canvas.transform, "Game Version");
        GameObject root = Add(canvas.transform, "Debug Console");
        Add(root.transform, "ShowDebug_Button/MessageCount", typeof(TextMeshProUGUI));
        Add(root.transform, "Debug_Log").GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
        Add(root.transform, "Debug_Log/DebugCommand_InputField", typeof(TMP_InputField));
        Add(root.transform, "Debug_Log/Scrollbar Vertical", typeof(Scrollbar));
        Add(root.transform, "Debug_Log/Viewport/Content", typeof(VerticalLayoutGroup));
        Add(root.transform, "Debug_Log/Viewport/Content/Item_Template/Text", typeof(TextMeshProUGUI));
        root.transform.Find("Debug_Log").gameObject.SetActive(false);
        DebugConsoleControl console = start<DebugConsoleControl>(root);
        // The scrollbar redraws the log when it moves.
        root.transform.Find("Debug_Log/Scrollbar Vertical").GetComponent<Scrollbar>().onValueChanged.AddListener(v => console.RedrawDebugLog());
        return console;
    }

    public static DebugConsoleControlOLD Old()
    {
        GameObject root = new GameObject("Debug Console", typeof(RectTransform));
        addCounters(root);
        Add(root.transform, "Debug_Log/HideDebug_Button");
        Add(root.transform, "Debug_Log/Viewport/Content/Item_Template/Message", typeof(TextMeshProUGUI));
        Add(root.transform, "Debug_Log/Viewport/Content/Item_Template/StackTrace", typeof(TextMeshProUGUI));
        root.transform.Find("Debug_Log").gameObject.SetActive(false);
        return start<DebugConsoleControlOLD>(root);
    }

    public static DebugConsoleControlOLD2 Old2()
    {
        GameObject root = new GameObject("Debug Console", typeof(RectTransform));
        addCounters(root);
        Add(root.transform, "HideDebug_Button").SetActive(false);
        Add(root.transform, "Debug_Log/Item_Template");
        root.transform.Find("Debug_Log").gameObject.SetActive(false);
        return start<DebugConsoleControlOLD2>(root);
    }

    public static DebugConsoleControlOptimized Optimized()
    {
        GameObject root = new GameObject("Debug Console", typeof(RectTransform));
        Add(root.transform, "ShowDebug_Button/MessageCount", typeof(TextMeshProUGUI));
        Add(root.transform, "Debug_Log", typeof(ScrollRect));
        Add(root.transform, "Debug_Log/DebugCommand_InputField", typeof(TMP_InputField));
        Add(root.transform, "Debug_Log/Viewport/Content", typeof(VerticalLayoutGroup));
        Add(root.transform, "Debug_Log/Viewport/Content/Item_Template", typeof(TextMeshProUGUI));
        root.transform.Find("Debug_Log").gameObject.SetActive(false);
        return start<DebugConsoleControlOptimized>(root);
    }

    static void addCounters(GameObject root)
    {
        Add(root.transform, "ShowDebug_Button/Counters/LogCount", typeof(TextMeshProUGUI));
        Add(root.transform, "ShowDebug_Button/Counters/WarningCount", typeof(TextMeshProUGUI));
        Add(root.transform, "ShowDebug_Button/Counters/ErrorCount", typeof(TextMeshProUGUI));
    }
}
