// Stand-in for Unity UI's Button: onClick fires when a tap reaches an active, interactable button.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }

        // Instantiate's copy starts without the original's runtime listeners, as in Unity.
        internal override void ResetForCopy()
        {
            base.ResetForCopy();
            m_OnClick = new ButtonClickedEvent();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }
}
