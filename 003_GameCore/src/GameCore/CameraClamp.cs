using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Each late frame moves the camera so its visible world rect stays inside clampingRect.
    /// </summary>
    public class CameraClamp : MonoBehaviour
    {
        public Camera cam;

        public Rect clampingRect;
        private void LateUpdate()
        {
            if (!cam) return;
            var q = cam.GetWorldRect(transform);
            // A zero-size rect turns clamping off; a zero width or height frees only that axis.
            if (clampingRect.size != Vector2.zero)
            {
                var p = q.ClampPosition(clampingRect);
                if (clampingRect.width == 0) p.x = q.x;
                if (clampingRect.height == 0) p.y = q.y;
                q = p;
            }
            cam.SetWorldRect(q, transform);
        }

        private void OnDrawGizmos()
        {
            DebugDraw.DrawRect(clampingRect, Color.red, 0.01f);
        }
    }
}
