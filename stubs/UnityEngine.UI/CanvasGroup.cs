// Stand-in for Unity's CanvasGroup (namespace UnityEngine, lives with the UI stand-ins): holds the group's alpha; draws nothing.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }
    }
}
