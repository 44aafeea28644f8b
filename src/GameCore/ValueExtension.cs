using System;
using UnityEngine;
namespace GameCore {
	public static class ValueExtension {
		public static Vector3 ToVector3(this Vector2 vec) => new Vector3(vec.x, vec.y);
		public static Vector3 ToVector3XZ(this Vector2 vec) => new Vector3(vec.x, 0, vec.y);

		public static bool IsNumeric(this string str) {
			// Accepts anything double parsing accepts under the current culture, including
			// exponents.
			return Double.TryParse(str, out _);
		}

		/// <summary>
		/// Runs body for 0 to count - 1.
		/// </summary>
		public static void For(this int count, Action<int> body) {
			for (int i = 0; i < count; i++) body(i);
		}

		/// <summary>
		/// Whether type is other or derives from or implements it; false for a null type.
		/// </summary>
		public static bool Is(this Type type, Type other) => type != null && other.IsAssignableFrom(type);

		/// <summary>
		/// The object as a T, or default when it is not one.
		/// </summary>
		public static T As<T>(this object obj) => obj is T t ? t : default(T);

		public static float Abs(this float v) => Mathf.Abs(v);

		/// <summary>
		/// Linear between a and b with t clamped to 0..1, truncated, e.g. 0 to 6 at 0.5 gives 3.
		/// </summary>
		public static int Lerp(this int a, int b, float t) => (int)Mathf.Lerp(a, b, t);

		public static Vector3 Divide(this Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
		public static Vector2 Divide(this Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
		public static Vector2 Multiply(this Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

		public static Vector2 SetX(this Vector2 v, float x) => new Vector2(x, v.y);
		public static Vector2 SetY(this Vector2 v, float y) => new Vector2(v.x, y);

		public static Color SetA(this Color c, float a) => new Color(c.r, c.g, c.b, a);

		/// <summary>
		/// The part of r inside bounds: each edge is clamped into bounds.
		/// </summary>
		public static Rect Clamp(this Rect r, Rect bounds) => Rect.MinMaxRect(
			Mathf.Clamp(r.xMin, bounds.xMin, bounds.xMax), Mathf.Clamp(r.yMin, bounds.yMin, bounds.yMax),
			Mathf.Clamp(r.xMax, bounds.xMin, bounds.xMax), Mathf.Clamp(r.yMax, bounds.yMin, bounds.yMax));

		/// <summary>
		/// r moved, size kept, so it lies inside bounds; on an axis where r is larger than bounds
		/// it is centred on bounds.
		/// </summary>
		public static Rect ClampPosition(this Rect r, Rect bounds) {
			r.x = r.width > bounds.width ? bounds.center.x - r.width / 2 : Mathf.Clamp(r.x, bounds.xMin, bounds.xMax - r.width);
			r.y = r.height > bounds.height ? bounds.center.y - r.height / 2 : Mathf.Clamp(r.y, bounds.yMin, bounds.yMax - r.height);
			return r;
		}

		// Each moves one edge; the opposite edge stays.
		public static Rect SetLeft(this Rect r, float v) { r.xMin = v; return r; }
		public static Rect SetRight(this Rect r, float v) { r.xMax = v; return r; }
		public static Rect SetBottom(this Rect r, float v) { r.yMin = v; return r; }
		public static Rect SetTop(this Rect r, float v) { r.yMax = v; return r; }

		/// <summary>
		/// Whether the layer with that index is in the mask.
		/// </summary>
		public static bool ContainsFlag(this LayerMask mask, int layer) => (mask.value & (1 << layer)) != 0;
	}
}
