// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public string sortingLayerName = "Default";
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public Color GetColor() { return m_Color; }
        public void SetColor(Color color) { m_Color = color; }
    }

    public static class RectTransformUtility
    {
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans)
        {
            return CalculateRelativeRectTransformBounds(trans, trans);
        }

        // The bounds of child's RectTransforms (itself and below), in root's local space.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            foreach (RectTransform rt in rects) {
                Rect r = rt.rect;
                foreach (Vector2 corner in new[] { r.min, r.max, new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMin) }) {
                    Vector3 p = root.InverseTransformPoint(rt.TransformPoint(corner));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }
}
