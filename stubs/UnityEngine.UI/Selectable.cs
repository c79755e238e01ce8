// Stand-in for Unity UI's Selectable: the interactable flag and the target graphic (Selectable.image).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
        }

        /// <summary>
        /// Only the flag counts here; Unity also checks the interactable flag of parent
        /// CanvasGroups.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }
    }
}
