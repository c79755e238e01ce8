// Stand-in for Unity UI's (legacy) InputField: the text being edited, onValueChanged when it changes (setting text fires it,
// as in Unity), onEndEdit. The host "types" by setting text, then ends the edit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
        }

        // Instantiate's copy starts without the original's runtime listeners, as in Unity.
        internal override void ResetForCopy()
        {
            base.ResetForCopy();
            m_OnValueChanged = new OnChangeEvent();
            m_OnEndEdit = new SubmitEvent();
        }
    }
}
