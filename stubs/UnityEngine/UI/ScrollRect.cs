// Stand-in for the Unity engine: ScrollRect (state only).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        /// <summary>
        /// Stored here, while Unity derives it from the content's position.
        /// </summary>
        float m_VerticalNormalizedPosition = 1;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public float verticalNormalizedPosition { get { return m_VerticalNormalizedPosition; } set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); } }
    }
}
