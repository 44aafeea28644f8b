/*
 * Builds and caches one quad Mesh per sprite from its bounds and texture rect, and gives the
 * sprite's pivot as a fraction of its rect.
 */
using System.Collections.Generic;

using UnityEngine;

namespace GameCore
{
	public static class SpriteExtension
	{
		public static Vector2 GetPercentPivot(this Sprite obj)
		{
			// Example: pivot (32, 16) in a 64x64 rect gives (0.5, 0.25).
			return obj.pivot.Divide(obj.rect.size);
		}

		static Dictionary<Sprite, Mesh> meshCaches = new Dictionary<Sprite, Mesh>();
		public static Mesh GetMesh(this Sprite sprite)
		{
			var mesh = default(Mesh);
			meshCaches.TryGetValue(sprite, out mesh);
			// A destroyed cached mesh also compares equal to null, so it is rebuilt.
			if (mesh == null)
			{
				mesh = sprite.CreateMesh();
				mesh.hideFlags = HideFlags.DontSave;
				meshCaches[sprite] = mesh;
			}
			return mesh;
		}
		static Mesh CreateMesh(this Sprite sprite)
		{
			var mesh = new Mesh();
			var bounds = sprite.bounds;
			// VERTICES
			mesh.vertices = new Vector3[] {
				new Vector3(bounds.min.x, bounds.min.y),
				new Vector3(bounds.min.x, bounds.max.y),
				new Vector3(bounds.max.x, bounds.max.y),
				new Vector3(bounds.max.x, bounds.min.y),
			};
			// TRIS
			mesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
			// UVS
			var px = new Vector2(
				1.0f / sprite.texture.width,
				1.0f / sprite.texture.height
			);
			var va = new Vector2(sprite.rect.x, sprite.rect.y);
			var vb = new Vector2(sprite.rect.x, sprite.rect.yMax);
			var vc = new Vector2(sprite.rect.xMax, sprite.rect.yMax);
			var vd = new Vector2(sprite.rect.xMax, sprite.rect.y);
			// Scaling by one over the texture size turns pixel corners into UVs; for example, x 64
			// in a 256-wide texture becomes 0.25. The corners follow the vertex order above.
			va.Scale(px);
			vb.Scale(px);
			vc.Scale(px);
			vd.Scale(px);
			mesh.uv = new Vector2[] { va, vb, vc, vd };
			// COLORS
			mesh.colors = new Color[] { Color.white, Color.white, Color.white, Color.white };
			return mesh;
		}
	}
}
