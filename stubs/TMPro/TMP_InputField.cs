// Stand-in for TMPro (TextMeshPro): TMP_InputField holding its text, with its change event.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";

        [NoClone] public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                if (value == null) value = "";
                if (m_Text == value) return;
                // The text is stored with no character limit or validation, unlike TextMeshPro.
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }
    }
}
