/*
 * Mirrors Unity log output into an on-screen list of expandable items with per-type counters.
 * receiveLogMessage is attached to Application.logMessageReceivedThreaded and may run off the main
 * thread, so it only enqueues under locker. LateUpdate drains the queue on the main thread, where
 * createLogItem clones the hidden template and refreshes the counter labels. Awake and
 * receiveLogMessage both call Initialize, and whichever runs first creates the queue, because
 * neither path can touch logQueue before it exists.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class DebugConsoleControlOLD : MonoBehaviour
{
    // Messages, errors, and warnings
    private int logCount = 0;
    private int warningCount = 0;
    private int errorCount = 0;

    // Storage
    private List<LogMessage> logMessages;

    private LogQueue logQueue;
    /// <summary>
    /// Guards logQueue, which the log callback writes and LateUpdate reads.
    /// </summary>
    private object locker = new object();

    // UI
    private GameObject itemTemplate;

    private bool isInitialized;

    /// <summary>
    /// Subscribes first, so the sample messages logged here arrive through receiveLogMessage and
    /// appear as items; that is two of each type, including an exception.
    /// </summary>
    void Awake () {
        Initialize();

        Debug.LogError("This is an error.");
        Debug.LogException(new System.Exception("This is an exception."));
        Debug.Log("This is a log.");
        Debug.LogWarning("This is a warning.");

        Debug.LogError("This is an error.");
        Debug.LogException(new System.Exception("This is an exception."));
        Debug.Log("This is a log.");
        Debug.LogWarning("This is a warning.");
    }

    void OnDisable () {
        // Detaches the threaded log callback so no messages are queued while the object is
        // disabled.
        Application.logMessageReceivedThreaded -= receiveLogMessage;
    }

    void LateUpdate () {
        if (isInitialized) {
            // Add pending log messages
            lock (locker) {
                // Items are created only while fewer than 300 are stored; once logMessages reaches
                // 300, further messages stay in the queue instead of being shown.
                while (logQueue.Count() > 0 && logMessages.Count < 300) {
                    createLogItem(logQueue.Dequeue());
                }
            }
        }
    }

    /// <summary>
    /// Hides the clicked object and activates its sibling named Debug_Log, so the button must share
    /// a parent with that panel.
    /// </summary>
    public void ShowDebugLog (GameObject uiObject) {
        uiObject.SetActive(false);
        uiObject.transform.parent.Find("Debug_Log").gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the clicked object's parent and activates ShowDebug_Button, which is looked up one
    /// level higher, as a sibling of that parent.
    /// </summary>
    public void HideDebugLog (GameObject uiObject) {
        uiObject.transform.parent.gameObject.SetActive(false);
        uiObject.transform.parent.parent.Find("ShowDebug_Button").gameObject.SetActive(true);
    }

    /// <summary>
    /// Switches an item between its collapsed height of 61 and a height that also fits its
    /// StackTrace child plus 6 units; a 120-high stack trace expands the item to 187. Width is
    /// fixed at 590 in both states.
    /// </summary>
    public void ToggleLogItem (GameObject uiObject) {
        RectTransform rectTransform = uiObject.GetComponent<RectTransform>();
        float minimizedHeight = 61f;

        if (Mathf.Approximately(rectTransform.sizeDelta.y, minimizedHeight)) {
            float fullAnchorHeight = minimizedHeight + uiObject.transform.Find("StackTrace").GetComponent<RectTransform>().sizeDelta.y + 6;
            rectTransform.sizeDelta = new Vector2(590, fullAnchorHeight);
        } else {
            rectTransform.sizeDelta = new Vector2(590, minimizedHeight);
        }
    }

    private void Initialize () {
        if (!isInitialized) {
            Application.logMessageReceivedThreaded += receiveLogMessage;
            logMessages = new List<LogMessage>();
            logQueue = new LogQueue();
            // The template is hidden so only its clones, which createLogItem activates, appear in
            // the list.
            itemTemplate = transform.Find("Debug_Log/Viewport/Content/Item_Template").gameObject;
            itemTemplate.SetActive(false);
            isInitialized = true;
        }
    }

    private void updateMessageCounters () {
        transform.Find("ShowDebug_Button/Counters/LogCount").GetComponent<TextMeshProUGUI>().text = "Messages: " + logCount;
        transform.Find("ShowDebug_Button/Counters/WarningCount").GetComponent<TextMeshProUGUI>().text = "Warnings: " + warningCount;
        transform.Find("ShowDebug_Button/Counters/ErrorCount").GetComponent<TextMeshProUGUI>().text = "Errors: " + errorCount;
    }

    private void createLogItem (LogMessage logMessage) {
        GameObject newItem = Instantiate(itemTemplate, itemTemplate.transform.parent);
        newItem.SetActive(true);
        newItem.transform.Find("Message").GetComponent<TextMeshProUGUI>().text = logMessage.message;
        newItem.transform.Find("StackTrace").GetComponent<TextMeshProUGUI>().text = logMessage.stackTrace;
        logMessages.Add(logMessage);

        switch (logMessage.type) {
            case LogType.Exception:
            case LogType.Error:
            case LogType.Assert:
                errorCount++;
                break;
            case LogType.Log:
                logCount++;
                break;
            case LogType.Warning:
                warningCount++;
                break;
        }
        updateMessageCounters();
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
    /// Singly linked FIFO with no locking of its own, so callers hold locker; Dequeue returns null
    /// when the queue is empty.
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
