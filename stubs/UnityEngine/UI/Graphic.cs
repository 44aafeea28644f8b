// Stand-in for the Unity engine: Graphic and MaskableGraphic (state only; nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material != null ? m_Material : (s_DefaultUI ??= new Material(Shader.Find("UI/Default"))); } set { m_Material = value; } }
        /// <summary>
        /// Gives material unchanged here, while Unity first passes it through the object's
        /// IMaterialModifier components, such as masks.
        /// </summary>
        public virtual Material materialForRendering { get { return material; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
