/*
 * Drives the console variants built by ConsoleScene through Unity's Debug logging, simulated keys
 * and mouse wheel, and EngineLoop.Frame, then reads back row texts, counter text and the
 * clipboard. Logged messages are not drawn at once: each test runs a frame before reading rows.
 * Rows of the main console and the optimized one are found by the name DebugMessage<i> under the
 * log content. The counters helper rebuilds the exact coloured text both consoles write to
 * MessageCount.
 */
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ConsoleTests : GameTest
{
    /// <summary>
    /// Path prefix of the log's row objects; row i is the child named DebugMessage&lt;i&gt;.
    /// </summary>
    const string rows = "Debug_Log/Viewport/Content/";

    static string row(Component console, int i)
    {
        // Reads the text box under row i; a row with no message reads as "".
        return ConsoleScene.Text(console.gameObject, rows + "DebugMessage" + i + "/Text").text;
    }

    static string counters(int messages, int warnings, int errors)
    {
        // The colours match those of the rows: white for messages, #FFC800 for warnings, #FF0000
        // for errors.
        return "<color=#FFFFFF>Messages:</color> " + messages + "   <color=#FFC800>Warnings:</color> " + warnings + "   <color=#FF0000>Errors:</color> " + errors;
    }

    // Job 15: messages logged anywhere are drawn as coloured rows in order and counted.
    [Fact]
    public void LoggedMessagesAreDrawnAsColouredRowsAndCounted()
    {
        DebugConsoleControl console = ConsoleScene.Console();

        Debug.Log("first");
        Debug.LogWarning("second");
        Debug.LogError("third");
        // The exception is drawn red with its type prefixed and is counted as an error, so the
        // counters read 4 messages, 1 warning and 2 errors.
        Debug.LogException(new System.Exception("fourth"));
        EngineLoop.Frame();

        Assert.Equal("<color=#FFFFFF>first</color>", row(console, 0));
        Assert.Equal("<color=#FFC800>second</color>", row(console, 1));
        Assert.Equal("<color=#FF0000>third</color>", row(console, 2));
        Assert.Equal("<color=#FF0000>Exception: fourth</color>", row(console, 3));
        // Row 4 exists but holds no text.
        Assert.Equal("", row(console, 4));
        Assert.Equal(counters(4, 1, 2), ConsoleScene.Text(console.gameObject, "ShowDebug_Button/MessageCount").text);
    }

    [Fact]
    public void LogKeepsTheLast100MessagesButCountsAll()
    {
        DebugConsoleControl console = ConsoleScene.Console();

        // 105 messages, 5 more than the log keeps: m0 to m4 are dropped from the log but still
        // counted.
        for (int i = 0; i < 105; i++)
        {
            Debug.Log("m" + i);
        }
        EngineLoop.Frame();
        // The copied log is one message per line, without colour tags.
        console.CopyLogToClipboard();

        string[] lines = GUIUtility.systemCopyBuffer.Split('\n');
        Assert.Equal(100, lines.Length);
        Assert.Equal("m5", lines[0]);
        Assert.Equal("m104", lines[99]);
        // The oldest kept message, m5, is now the top row.
        Assert.Equal("<color=#FFFFFF>m5</color>", row(console, 0));
        Assert.Equal(counters(105, 0, 0), ConsoleScene.Text(console.gameObject, "ShowDebug_Button/MessageCount").text);
    }

    [Fact]
    public void MessageLoggedFromAnotherThreadIsDrawnOnTheNextFrame()
    {
        DebugConsoleControl console = ConsoleScene.Console();

        // The worker logs and finishes before any frame runs, so nothing is drawn yet.
        Thread thread = new Thread(() => Debug.LogWarning("from a worker"));
        thread.Start();
        thread.Join();
        Assert.Equal("", row(console, 0));
        // The queued message is drawn on this frame.
        EngineLoop.Frame();

        Assert.Equal("<color=#FFC800>from a worker</color>", row(console, 0));
    }

    [Fact]
    public void RowsStopAtTheWindowAndTheMouseWheelScrollsThem()
    {
        DebugConsoleControl console = ConsoleScene.Console();
        for (int i = 0; i < 10; i++)
        {
            Debug.Log("m" + i);
        }
        EngineLoop.Frame();
        // Only six rows fit the 100-unit window, so of ten messages rows 0 to 5 show m0 to m5 and
        // row 6 stays empty.
        Assert.Equal("<color=#FFFFFF>m5</color>", row(console, 5));
        Assert.Equal("", row(console, 6));

        // One notch down moves the view 20 units: the first row (19.22 high) leaves it.
        Input.mouseScrollDelta = new Vector2(0, -1);
        console.ScrollWithMouseWheel();

        // After the scroll the rows start at m1 and end at m6.
        Assert.Equal("<color=#FFFFFF>m1</color>", row(console, 0));
        Assert.Equal("<color=#FFFFFF>m6</color>", row(console, 5));
    }

    [Theory]
    [InlineData("log_test", "Debug command: log_test|This is an error.|Exception: This is an exception.|This is a message.|This is a warning.", 5, 1, 2)]
    [InlineData("help", "Debug command: help|Unrecognized debug command.", 2, 0, 0)]
    public void ReturnEntersTheTypedCommand(string command, string expected, int messages, int warnings, int errors)
    {
        // Each case lists the expected log with '|' for newlines: the echoed command comes first,
        // then what the command logs. "help" gives two plain messages and no warnings or errors.
        DebugConsoleControl console = ConsoleScene.Console();
        TMP_InputField field = console.transform.Find("Debug_Log/DebugCommand_InputField").GetComponent<TMP_InputField>();
        field.text = command;
        // The console must be waiting for a command before Return enters the field's text.
        console.ToggleWaitingForDebugCommand(true);

        Input.SetKey(KeyCode.Return, true);
        EngineLoop.Frame();
        EngineLoop.Frame();
        console.CopyLogToClipboard();

        // Entering the command empties the input field.
        Assert.Equal("", field.text);
        Assert.Equal(expected.Replace('|', '\n'), GUIUtility.systemCopyBuffer);
        Assert.Equal(counters(messages, warnings, errors), ConsoleScene.Text(console.gameObject, "ShowDebug_Button/MessageCount").text);
    }

    [Fact]
    public void HideDebugCommandHidesEveryDebugObject()
    {
        DebugConsoleControl console = ConsoleScene.Console();
        TMP_InputField field = console.transform.Find("Debug_Log/DebugCommand_InputField").GetComponent<TMP_InputField>();
        field.text = "hide_debug";

        // Called directly, with no key press or frame.
        console.EnterDebugCommand(field);

        // ConsoleScene.Console puts the console under a canvas that also holds the FPS and Game
        // Version objects.
        Transform canvas = console.transform.parent;
        Assert.False(canvas.Find("FPS").gameObject.activeSelf);
        Assert.False(canvas.Find("Game Version").gameObject.activeSelf);
        Assert.False(console.gameObject.activeSelf);
    }

    [Fact]
    public void AltF12ShowsTheLogAndHideReturnsTheButton()
    {
        DebugConsoleControl console = ConsoleScene.Console();
        GameObject log = console.transform.Find("Debug_Log").gameObject;
        GameObject button = console.transform.Find("ShowDebug_Button").gameObject;

        // F12 alone leaves the log closed; it opens only with LeftAlt held.
        Input.SetKey(KeyCode.F12, true);
        EngineLoop.Frame();
        Assert.False(log.activeSelf);
        Input.SetKey(KeyCode.F12, false);
        Input.SetKey(KeyCode.LeftAlt, true);
        Input.SetKey(KeyCode.F12, true);
        EngineLoop.Frame();
        Assert.True(log.activeSelf);
        Assert.False(button.activeSelf);

        // Hiding swaps back: the log closes and the show button returns.
        console.HideDebugLog();
        Assert.False(log.activeSelf);
        Assert.True(button.activeSelf);
    }

    [Fact]
    public void ClearEmptiesRowsCountersAndQueue()
    {
        DebugConsoleControl console = ConsoleScene.Console();
        Debug.Log("drawn");
        EngineLoop.Frame();
        // This message is still queued, not drawn, when the log is cleared.
        Debug.Log("still queued");

        console.ClearDebugLog();
        // The frame after clearing draws nothing, so the queued message was dropped too.
        EngineLoop.Frame();

        Assert.Equal("", row(console, 0));
        Assert.Equal(counters(0, 0, 0), ConsoleScene.Text(console.gameObject, "ShowDebug_Button/MessageCount").text);
        console.CopyLogToClipboard();
        Assert.Equal("", GUIUtility.systemCopyBuffer);
    }

    // Job 16: DebugConsoleControlOLD makes a row per message from Item_Template after its own samples.
    [Fact]
    public void OldConsoleMakesARowPerMessage()
    {
        // Nine active rows: the console's own eight sample messages come first, then "mine". Only
        // active children are counted, so an inactive template is left out. The counters 3, 2 and
        // 4 sum to those nine rows.
        DebugConsoleControlOLD console = ConsoleScene.Old();
        Debug.Log("mine");
        EngineLoop.Frame();

        List<Transform> made = new List<Transform>();
        foreach (Transform t in console.transform.Find("Debug_Log/Viewport/Content"))
        {
            if (t.gameObject.activeSelf)
            {
                made.Add(t);
            }
        }
        Assert.Equal(9, made.Count);
        Assert.Equal("This is an error.", made[0].Find("Message").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("mine", made[8].Find("Message").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Messages: 3", ConsoleScene.Text(console.gameObject, "ShowDebug_Button/Counters/LogCount").text);
        Assert.Equal("Warnings: 2", ConsoleScene.Text(console.gameObject, "ShowDebug_Button/Counters/WarningCount").text);
        Assert.Equal("Errors: 4", ConsoleScene.Text(console.gameObject, "ShowDebug_Button/Counters/ErrorCount").text);
    }

    // Job 16: DebugConsoleControlOLD2 counts what it receives and lays out its 12 rows.
    [Fact]
    public void Old2ConsoleCountsMessagesAndLaysOutItsRows()
    {
        // Two messages are logged, yet the counters expected are 20 messages, 1 warning and 1
        // error.
        DebugConsoleControlOLD2 console = ConsoleScene.Old2();
        Debug.LogWarning("careful");
        Debug.LogError("broken");
        EngineLoop.Frame();

        Transform log = console.transform.Find("Debug_Log");
        Assert.Equal(12, log.childCount);
        // Rows step 65 units down from y = 60, so the twelfth row (index 11) sits at 60 - 715 =
        // -655.
        Assert.Equal(new Vector2(0, 60f - 11 * 65f), log.GetChild(11).GetComponent<RectTransform>().anchoredPosition);
        Assert.Equal("Messages: 20", ConsoleScene.Text(console.gameObject, "ShowDebug_Button/Counters/LogCount").text);
        Assert.Equal("Warnings: 1", ConsoleScene.Text(console.gameObject, "ShowDebug_Button/Counters/WarningCount").text);
        Assert.Equal("Errors: 1", ConsoleScene.Text(console.gameObject, "ShowDebug_Button/Counters/ErrorCount").text);
    }

    // Job 16: DebugConsoleControlOptimized fills its pooled text boxes in order.
    [Fact]
    public void OptimizedConsoleFillsItsPool()
    {
        // The pooled boxes hold their text directly, with no Text child. Boxes past the last
        // message stay inactive.
        DebugConsoleControlOptimized console = ConsoleScene.Optimized();
        Debug.Log("first");
        Debug.LogError("second");
        EngineLoop.Frame();

        Assert.Equal("<color=#FFFFFF>first</color>", ConsoleScene.Text(console.gameObject, rows + "DebugMessage0").text);
        Assert.Equal("<color=#FF0000>second</color>", ConsoleScene.Text(console.gameObject, rows + "DebugMessage1").text);
        Assert.True(console.transform.Find(rows + "DebugMessage1").gameObject.activeSelf);
        Assert.False(console.transform.Find(rows + "DebugMessage2").gameObject.activeSelf);
        Assert.Equal(counters(2, 0, 1), ConsoleScene.Text(console.gameObject, "ShowDebug_Button/MessageCount").text);
    }

    [Fact]
    public void OptimizedConsoleDropsTheOldestRowAt100()
    {
        // The optimized console keeps the same 100-message limit: of 105, m5 to m104 remain.
        DebugConsoleControlOptimized console = ConsoleScene.Optimized();
        for (int i = 0; i < 105; i++)
        {
            Debug.Log("m" + i);
        }
        EngineLoop.Frame();
        console.CopyLogToClipboard();

        string[] lines = GUIUtility.systemCopyBuffer.Split('\n');
        Assert.Equal(100, lines.Length);
        Assert.Equal("m5", lines[0]);
        Assert.Equal("m104", lines[99]);
    }
}
