/*
 * Each frame, in LateUpdate after Update-driven movement, keeps the camera's world rectangle
 * inside clampingRect and writes the adjusted rectangle back to the camera.
 */
using UnityEngine;

namespace GameCore
{
    public class CameraClamp : MonoBehaviour
    {
        public Camera cam;

        public Rect clampingRect;
        private void LateUpdate()
        {
            if (!cam) return;
            var rect = cam.GetWorldRect(transform);
            // A zero size turns clamping off; a zero width or height frees only that axis by
            // restoring the unclamped x or y.
            if (clampingRect.size != Vector2.zero)
            {
                var clamped = rect.ClampPosition(clampingRect);
                if (clampingRect.width == 0) clamped.x = rect.x;
                if (clampingRect.height == 0) clamped.y = rect.y;
                rect = clamped;
            }
            cam.SetWorldRect(rect, transform);
        }

        private void OnDrawGizmos()
        {
            DebugDraw.DrawRect(clampingRect, Color.red, 0.01f);
        }
    }
}
