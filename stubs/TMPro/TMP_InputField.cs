// Stand-in for TMPro (TextMeshPro): TMP_InputField holding its text, with its change, end-edit and submit events.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string m_Text = "";

        [NoClone] public OnChangeEvent onValueChanged = new OnChangeEvent();
        [NoClone] public SubmitEvent onEndEdit = new SubmitEvent();
        [NoClone] public SubmitEvent onSubmit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            if (value == null) value = "";
            if (m_Text == value) return;
            m_Text = value;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }
    }
}
