/*
 * Log console that builds a fixed pool of 12 item rows once and repositions them every LateUpdate,
 * instead of creating one object per message. receiveLogMessage enqueues each message and bumps
 * the per-type counters inside the same lock that LateUpdate takes to refresh the counter labels.
 * Initialize is guarded by isInitialized and is called from both Awake and the log callback,
 * whichever comes first. The show and hide handlers find the panel and buttons as siblings of the
 * clicked object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugConsoleControlOLD2 : MonoBehaviour
{
    // Messages, errors, and warnings
    private int logCount = 0;
    private int warningCount = 0;
    private int errorCount = 0;

    // Storage
    private List<RectTransform> items;
    private List<LogMessage> logMessages;

    private LogQueue logQueue;
    private object locker = new object();

    // UI
    private GameObject itemTemplate;

    private bool isInitialized;

    void Awake () {
        Initialize();

        // Feeds twenty numbered entries straight into receiveLogMessage without going through
        // Unity's log, so logCount reaches 20 before any real message arrives.
        for (int i = 0; i < 20; i++) {
            receiveLogMessage(i.ToString(), "This is item " + i, LogType.Log);
        }
    }

    void OnDisable () {
        Application.logMessageReceivedThreaded -= receiveLogMessage;
    }

    void LateUpdate () {
        if (isInitialized) {
            // Add pending log messages
            lock (locker) {
                // Counter labels are refreshed inside the lock because receiveLogMessage may
                // change the counts from another thread.
                updateMessageCounters();

                RectTransform viewportRect = transform.Find("Debug_Log").GetComponent<RectTransform>();
                
                for (int i = 0; i < items.Count; i++) {
                    // Stacks the pooled rows top-down at a 65-unit pitch starting at y = 60: row 0
                    // sits at 60, row 1 at -5 and row 11 at -655.
                    items[i].anchoredPosition = new Vector2(0, 60f - i * 65f);
                }
            }
        }
    }

    public void UpdateLogWindow (Scrollbar scrollBar) {
    }

    /// <summary>
    /// Hides the clicked button and activates Debug_Log and HideDebug_Button, both found under the
    /// clicked object's parent.
    /// </summary>
    public void ShowDebugLog (GameObject uiObject) {
        uiObject.SetActive(false);
        uiObject.transform.parent.Find("Debug_Log").gameObject.SetActive(true);
        uiObject.transform.parent.Find("HideDebug_Button").gameObject.SetActive(true);
    }

    /// <summary>
    /// Reverses ShowDebugLog by hiding the clicked button and the panel, then showing
    /// ShowDebug_Button; all three must be siblings.
    /// </summary>
    public void HideDebugLog (GameObject uiObject) {
        uiObject.SetActive(false);
        uiObject.transform.parent.Find("Debug_Log").gameObject.SetActive(false);
        uiObject.transform.parent.Find("ShowDebug_Button").gameObject.SetActive(true);
    }

    /// <summary>
    /// Toggles a row between 61 units high and 61 plus its StackTrace height plus 6, so a 40-high
    /// trace gives 107. Width stays 590 either way.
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
            itemTemplate = transform.Find("Debug_Log/Item_Template").gameObject;
            items = new List<RectTransform>();
            
            // Clones the template twelve times into its own parent and keeps the rows in items, so
            // LateUpdate can place them by index.
            for (int i = 0; i < 12; i++) {
                GameObject newItem = Instantiate(itemTemplate, itemTemplate.transform.parent);
                items.Add(newItem.GetComponent<RectTransform>());
            }
            
            // The template itself is removed once the pool exists; Destroy takes effect at the end
            // of the frame, after the clones have been made.
            Destroy(itemTemplate);

            isInitialized = true;
        }
    }

    private void updateMessageCounters () {
        transform.Find("ShowDebug_Button/Counters/LogCount").GetComponent<TextMeshProUGUI>().text = "Messages: " + logCount;
        transform.Find("ShowDebug_Button/Counters/WarningCount").GetComponent<TextMeshProUGUI>().text = "Warnings: " + warningCount;
        transform.Find("ShowDebug_Button/Counters/ErrorCount").GetComponent<TextMeshProUGUI>().text = "Errors: " + errorCount;
    }

    private void receiveLogMessage (string message, string stackTrace, LogType type) {
        if (!isInitialized) {
            Initialize();
        }

        LogMessage log = new LogMessage(message, stackTrace, type);

        lock (locker) {
            logQueue.Enqueue(log);

            // Exception and Assert are counted as errors together with Error.
            switch (type) {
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
    /// Singly linked FIFO without internal locking; Enqueue is called only inside lock (locker). An
    /// empty queue returns null from Dequeue.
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
