/*
 * Sizes and places a SpriteRenderer so it fills a rect, or sets its alpha.
 */
using UnityEngine;

namespace GameCore
{
	public static class SpriteRendererExtension
	{

		public static SpriteRenderer SetRect(this SpriteRenderer obj, Rect v)
		{
			if (obj == null) return obj;
			if (obj.sprite == null) return obj;
			obj.size = v.size;
			// Offsetting by the pivot fraction times the size puts the sprite's lower-left corner
			// at v.position, and z becomes 0.
			obj.transform.position = v.position + obj.sprite.GetPercentPivot().Multiply(obj.size);
			return obj;
		}


		public static SpriteRenderer SetAlpha(this SpriteRenderer obj, float v)
		{
			if (obj)
			{
				obj.color = obj.color.SetA(v);
			}

			return obj;
		}

	}
}
