using System;
using UnityEngine;
namespace GameCore {
	public static class ValueExtension {
		public static Vector3 ToVector3(this Vector2 vec) => new Vector3(vec.x, vec.y);
		public static Vector3 ToVector3XZ(this Vector2 vec) => new Vector3(vec.x, 0, vec.y);

		public static bool IsNumeric(this string str) {
			// Accepts anything double parsing accepts under the current culture, including
			// exponents.
			return Double.TryParse(str, out var number);
		}
	}
}
