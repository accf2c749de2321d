using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the debug console objects each console variant finds under its own transform, as the
/// scene holds them.
/// </summary>
public static class ConsoleScene
{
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
        SceneBuilder.Child(canvas, "FPS");
        SceneBuilder.Child(canvas, "Game Version");
        GameObject root = SceneBuilder.Child(canvas, "Debug Console");
        SceneBuilder.Child(root, "ShowDebug_Button/MessageCount", typeof(TextMeshProUGUI));
        SceneBuilder.Child(root, "Debug_Log").GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
        SceneBuilder.Child(root, "Debug_Log/DebugCommand_InputField", typeof(TMP_InputField));
        SceneBuilder.Child(root, "Debug_Log/Scrollbar Vertical", typeof(Scrollbar));
        SceneBuilder.Child(root, "Debug_Log/Viewport/Content", typeof(VerticalLayoutGroup));
        SceneBuilder.Child(root, "Debug_Log/Viewport/Content/Item_Template/Text", typeof(TextMeshProUGUI));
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
        SceneBuilder.Child(root, "Debug_Log/HideDebug_Button");
        SceneBuilder.Child(root, "Debug_Log/Viewport/Content/Item_Template/Message", typeof(TextMeshProUGUI));
        SceneBuilder.Child(root, "Debug_Log/Viewport/Content/Item_Template/StackTrace", typeof(TextMeshProUGUI));
        root.transform.Find("Debug_Log").gameObject.SetActive(false);
        return start<DebugConsoleControlOLD>(root);
    }

    public static DebugConsoleControlOLD2 Old2()
    {
        GameObject root = new GameObject("Debug Console", typeof(RectTransform));
        addCounters(root);
        SceneBuilder.Child(root, "HideDebug_Button").SetActive(false);
        SceneBuilder.Child(root, "Debug_Log/Item_Template");
        root.transform.Find("Debug_Log").gameObject.SetActive(false);
        return start<DebugConsoleControlOLD2>(root);
    }

    public static DebugConsoleControlOptimized Optimized()
    {
        GameObject root = new GameObject("Debug Console", typeof(RectTransform));
        SceneBuilder.Child(root, "ShowDebug_Button/MessageCount", typeof(TextMeshProUGUI));
        SceneBuilder.Child(root, "Debug_Log", typeof(ScrollRect));
        SceneBuilder.Child(root, "Debug_Log/DebugCommand_InputField", typeof(TMP_InputField));
        SceneBuilder.Child(root, "Debug_Log/Viewport/Content", typeof(VerticalLayoutGroup));
        SceneBuilder.Child(root, "Debug_Log/Viewport/Content/Item_Template", typeof(TextMeshProUGUI));
        root.transform.Find("Debug_Log").gameObject.SetActive(false);
        return start<DebugConsoleControlOptimized>(root);
    }

    static void addCounters(GameObject root)
    {
        SceneBuilder.Child(root, "ShowDebug_Button/Counters/LogCount", typeof(TextMeshProUGUI));
        SceneBuilder.Child(root, "ShowDebug_Button/Counters/WarningCount", typeof(TextMeshProUGUI));
        SceneBuilder.Child(root, "ShowDebug_Button/Counters/ErrorCount", typeof(TextMeshProUGUI));
    }
}
