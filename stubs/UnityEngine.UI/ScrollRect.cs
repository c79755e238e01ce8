// Stand-in for Unity UI's ScrollRect: the scroll position (normalized, 0..1 per axis) and onValueChanged; no dragging physics.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_NormalizedPosition;

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        // Instantiate's copy starts without the original's runtime listeners, as in Unity.
        internal override void ResetForCopy()
        {
            base.ResetForCopy();
            m_OnValueChanged = new ScrollRectEvent();
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                if (m_NormalizedPosition == value) return;
                m_NormalizedPosition = value;
                m_OnValueChanged.Invoke(m_NormalizedPosition);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
        }
    }
}
