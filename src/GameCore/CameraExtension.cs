using UnityEngine;

namespace GameCore {
	public static class CameraExtension {
		/// <summary>
		/// Where the ray through the screen point meets the horizontal plane at height planeY.
		/// </summary>
		public static Vector3 GetWorldPositionOnPlaneXZ(this Camera cam, Vector3 screenPos, float planeY = 0) {
			var ray = cam.ScreenPointToRay(screenPos);
			return ray.GetPoint((planeY - ray.origin.y) / ray.direction.y);
		}

		/// <summary>
		/// The world rect an orthographic camera shows when centred at t, the transform that
		/// carries it.
		/// </summary>
		public static Rect GetWorldRect(this Camera cam, Transform t) {
			var size = new Vector2(2 * cam.orthographicSize * cam.aspect, 2 * cam.orthographicSize);
			return new Rect((Vector2)t.position - size / 2, size);
		}

		/// <summary>
		/// The inverse of GetWorldRect: moves t (keeping its z) to the rect's centre and fits the
		/// orthographic size to the rect's height.
		/// </summary>
		public static void SetWorldRect(this Camera cam, Rect rect, Transform t) {
			t.position = new Vector3(rect.center.x, rect.center.y, t.position.z);
			cam.orthographicSize = rect.height / 2;
		}
	}
}
