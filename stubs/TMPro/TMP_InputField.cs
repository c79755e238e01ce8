// Stand-in for TextMesh Pro's TMP_InputField: the text being edited, onValueChanged when it changes (setting text fires it,
// as in TMP), onEndEdit, onSelect when selected. The host "types" by setting text, then ends the edit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        bool m_IsFocused;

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

        public SelectionEvent onSelect
        {
            get { return m_OnSelect; }
        }

        // Instantiate's copy starts without the original's runtime listeners, as in Unity.
        internal override void ResetForCopy()
        {
            base.ResetForCopy();
            m_OnValueChanged = new OnChangeEvent();
            m_OnEndEdit = new SubmitEvent();
            m_OnSelect = new SelectionEvent();
        }

        public bool isFocused
        {
            get { return m_IsFocused; }
        }

        public void Select()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnSelect.Invoke(m_Text);
        }

        public void ActivateInputField()
        {
            m_IsFocused = true;
        }
    }
}
