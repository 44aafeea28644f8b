using UnityEngine;

namespace GameCore {
	/// <summary>
	/// Debug lines for the scene view, like Debug.DrawLine.
	/// </summary>
	public static class DebugDraw {
		/// <summary>
		/// Draws the rect's four edges on the XY plane, white by default.
		/// </summary>
		public static void DrawRect(Rect rect, Color? color = null, float duration = 0) {
			var c = color ?? Color.white;
			Vector3 bottomLeft = rect.min, bottomRight = new Vector2(rect.xMax, rect.yMin);
			Vector3 topRight = rect.max, topLeft = new Vector2(rect.xMin, rect.yMax);
			Debug.DrawLine(bottomLeft, bottomRight, c, duration);
			Debug.DrawLine(bottomRight, topRight, c, duration);
			Debug.DrawLine(topRight, topLeft, c, duration);
			Debug.DrawLine(topLeft, bottomLeft, c, duration);
		}
	}
}
