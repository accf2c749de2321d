/*
 * Shows Unity log output in a scrollable panel built from a fixed pool of maxLogCount text rows,
 * with colored per-type counters and a small command input. receiveLogMessage may run on any
 * thread, so it only enqueues under locker. The spawnLogItems coroutine, started once from
 * Initialize, drains the queue on every frame on the main thread, fills rows and refreshes the
 * counter label. Update checks for Enter while waitingForEnterKeyPress is set, and for Alt+F12 to
 * open the panel.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class DebugConsoleControlOptimized : MonoBehaviour
{
    // Messages, errors, and warnings
    private int logCount = 0;
    /// <summary>
    /// Size of the row pool and the largest number of messages kept; older ones are discarded past
    /// this.
    /// </summary>
    private int maxLogCount = 100;
    private int warningCount = 0;
    private int errorCount = 0;

    // Storage
    private List<LogMessage> logMessages;

    private LogQueue logQueue;
    private object locker = new object();

    // UI
    private TextMeshProUGUI[] textBoxes;
    private GameObject itemTemplate;

    private bool isInitialized;
    private bool waitingForEnterKeyPress = false;
    private ScrollRect scrollRect;
    private RectTransform rectTransform;
    private VerticalLayoutGroup verticalLayoutGroup;

    void Awake () {
        Initialize();
    }

    void OnDisable () {
        Application.logMessageReceivedThreaded -= receiveLogMessage;
    }

    void Update () {
        if (isInitialized) {
            lock (locker) {
                if (waitingForEnterKeyPress) {
                    if (Input.GetKeyDown(KeyCode.Return)) {
                        EnterDebugCommand(transform.Find("Debug_Log/DebugCommand_InputField").GetComponent<TMP_InputField>());
                    }
                }
            }

            // Alt+F12 only opens the panel; closing goes through HideDebugLog.
            if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.F12)) {
                ShowDebugLog();
            }
        }
    }

    public void ShowDebugLog () {
        transform.Find("ShowDebug_Button").gameObject.SetActive(false);
        transform.Find("Debug_Log").gameObject.SetActive(true);
        // A normalized position of 0 is the bottom of a ScrollRect, so opening the panel jumps to
        // the newest rows.
        scrollRect.verticalNormalizedPosition = 0;
    }

    public void HideDebugLog () {
        transform.Find("Debug_Log").gameObject.SetActive(false);
        transform.Find("ShowDebug_Button").gameObject.SetActive(true);
        scrollRect.verticalNormalizedPosition = 0;
    }

    public void CopyLogToClipboard () {
        string log = "";

        // Joins one line per stored message from the pooled row text, with the <color=#RRGGBB> and
        // </color> tags removed. The regex matches only six-digit hex colors, which is the form
        // spawnLogItems writes. Two messages give two lines with no trailing newline.
        for (int i = 0; i < logMessages.Count; i++) {
            log += System.Text.RegularExpressions.Regex.Replace(textBoxes[i].text, @"<((color=#[A-Fa-f0-9]{6})|(/color))>", "");
            if (i < logMessages.Count - 1) {
                log += "\n";
            }
        }

        // An IMGUI TextEditor reaches the system clipboard: selecting all of its text and calling
        // Copy places the text there.
        TextEditor textEditor = new TextEditor();
        textEditor.text = log;
        textEditor.SelectAll();
        textEditor.Copy();
    }

    public void ToggleWaitingForDebugCommand (bool waiting) {
        waitingForEnterKeyPress = waiting;
    }

    /// <summary>
    /// Clears the field and echoes the command through Debug.Log, so the echo and any output come
    /// back into the console via receiveLogMessage. Only log_test is recognized, and it emits an
    /// error, an exception, a log and a warning.
    /// </summary>
    public void EnterDebugCommand (TMP_InputField inputField) {
        string debugCommand = inputField.text;
        inputField.text = "";

        Debug.Log("Debug command: " + debugCommand);

        if (debugCommand == "log_test") {
            Debug.LogError("This is an error.");
            Debug.LogException(new System.Exception("This is an exception."));
            Debug.Log("This is a log.");
            Debug.LogWarning("This is a warning.");
        } else {
            Debug.Log("Unrecognized debug command.");
        }
    }

    private void Initialize () {
        if (!isInitialized) {
            Application.logMessageReceivedThreaded += receiveLogMessage;
            logMessages = new List<LogMessage>();
            logQueue = new LogQueue();
            // Clones inherit the template's inactive state, so pooled rows stay invisible until
            // spawnLogItems activates them.
            itemTemplate = transform.Find("Debug_Log/Viewport/Content/Item_Template").gameObject;
            itemTemplate.SetActive(false);
            scrollRect = transform.Find("Debug_Log").GetComponent<ScrollRect>();
            rectTransform = transform.Find("Debug_Log/Viewport/Content").GetComponent<RectTransform>();
            verticalLayoutGroup = rectTransform.GetComponent<VerticalLayoutGroup>();

            // Create pool
            textBoxes = new TextMeshProUGUI[maxLogCount];
            for (int i = 0; i < maxLogCount; i++) {
                GameObject newItem = Instantiate(itemTemplate, itemTemplate.transform.parent);
                newItem.name = "DebugMessage" + i;
                textBoxes[i] = newItem.GetComponent<TextMeshProUGUI>();
            }

            // The coroutine runs for the life of the component and is the only place the queue is
            // drained.
            StartCoroutine(spawnLogItems());
            isInitialized = true;
        }
    }

    private void updateMessageCounters () {
        TextMeshProUGUI textObject = transform.Find("ShowDebug_Button/MessageCount").GetComponent<TextMeshProUGUI>();
        textObject.text = "<color=#FFFFFF>Messages:</color> " + logCount + "   ";
        textObject.text += "<color=#FFC800>Warnings:</color> " + warningCount + "   ";
        textObject.text += "<color=#FF0000>Errors:</color> " + errorCount;
    }

    /// <summary>
    /// Each frame moves queued messages into the pool: the oldest row is dropped at maxLogCount,
    /// so textBoxes[i] always shows logMessages[i].
    /// </summary>
    private IEnumerator spawnLogItems () {
        while (true) {
            lock (locker) {
                while (logQueue.Count() > 0) {
                    LogMessage logMessage = logQueue.Dequeue();
                    // When the pool is full, the oldest message is removed and each row takes its
                    // successor's text. With 100 stored, the 101st drops logMessages[0], copies
                    // rows 1..99 into 0..98 and is then written to row 99.
                    if (logMessages.Count >= maxLogCount) {
                        logMessages.RemoveAt(0);
                        for (int i = 0; i < logMessages.Count; i++) {
                            textBoxes[i].text = textBoxes[i + 1].text;
                        }
                    }
                    logMessages.Add(logMessage);

                    TextMeshProUGUI textBox = textBoxes[logMessages.Count - 1];
                    // Warning is amber and Log is white; every other type (Error, Assert,
                    // Exception) is red.
                    textBox.text = "<color=#" + (logMessage.type == LogType.Warning ? "FFC800" : (logMessage.type == LogType.Log ? "FFFFFF" : "FF0000")) + ">" + logMessage.message + "</color>";
                    textBox.gameObject.SetActive(true);

                    // logCount counts every message regardless of type, so it is the total; Assert
                    // adds only to this total, not to errorCount.
                    logCount++;
                    if (logMessage.type == LogType.Warning) {
                        warningCount++;
                    } else if (logMessage.type == LogType.Error || logMessage.type == LogType.Exception) {
                        errorCount++;
                    }
                }
            }
            updateMessageCounters();
            yield return null;
        }
    }

    private void receiveLogMessage (string message, string stackTrace, LogType type) {
        if (!isInitialized) {
            Initialize();
        }

        LogMessage log = new LogMessage(message, stackTrace, type);

        lock (locker) {
            logQueue.Enqueue(log);
        }
    }

    private class LogMessage
    {
        public readonly string message;
        public readonly string stackTrace;
        public readonly LogType type;

        public LogMessage (string message, string stackTrace, LogType type)
        {
            this.message = message;
            this.stackTrace = stackTrace;
            this.type = type;
        }
    }

    /// <summary>
    /// Singly linked FIFO without locking of its own; every use here is inside lock (locker).
    /// Dequeue returns null on an empty queue and clears backNode when the last node leaves, so the
    /// next Enqueue starts a fresh chain.
    /// </summary>
    private class LogQueue
    {
        private Node frontNode;
        private Node backNode;

        private int count;

        public LogQueue ()
        {
        }

        public void Enqueue (LogMessage logMessage)
        {
            Node node = new Node(logMessage);

            if (frontNode == null) {
                frontNode = node;
            } else {
                backNode.nextNode = node;
            }

            backNode = node;
            count++;
        }

        public LogMessage Dequeue ()
        {
            if (count == 0) {
                return null;
            }

            LogMessage logMessage = frontNode.logMessage;

            frontNode = frontNode.nextNode;

            count--;

            if (count == 0) {
                backNode = null;
            }

            return logMessage;
        }

        public void Empty ()
        {
            count = 0;
            frontNode = null;
            backNode = null;
        }

        public int Count ()
        {
            return count;
        }

        private class Node
        {
            public Node nextNode;
            public LogMessage logMessage;

            public Node (LogMessage logMessage)
            {
                this.logMessage = logMessage;
            }
        }
    }
}
