/*
 * Converts between textures and sprites and copies texture pixels. ForceInstantiate draws the
 * source into a temporary RenderTexture and reads it back into a new Texture2D, then restores the
 * active RenderTexture and releases the temporary.
 */
using UnityEngine;


namespace GameCore
{
	public static class TextureExtension
	{
		public static Sprite ToSprite(this Texture2D tex)
		{
			// The sprite covers the whole texture, with its pivot at the center.
			return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
		}

		public static Texture2D ToTexture2D(this RenderTexture rt)
		{
			RenderTexture.active = rt;
			var tex2D = new Texture2D(rt.width, rt.height);
			tex2D.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
			tex2D.Apply();
			return tex2D;
		}


		/**
		 * 
		 * [假實例化]
		 * 變相把data複製一份出來
		 ***/
		public static Texture2D ForceInstantiate(this Texture2D texture)
		{
			if (texture == null) return null;

			RenderTexture tmp = RenderTexture.GetTemporary(
					    texture.width,
					    texture.height,
					    0,
					    RenderTextureFormat.Default,
					    RenderTextureReadWrite.Linear);
			Graphics.Blit(texture, tmp);

			RenderTexture preRT = RenderTexture.active;
			RenderTexture.active = tmp;

			Texture2D result = new Texture2D(texture.width, texture.height);
			result.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);
			result.Apply();

			RenderTexture.active = preRT;
			RenderTexture.ReleaseTemporary(tmp);

			return result;
		}
		public static void SetPixels(this Texture2D tex, Color color)
		{
			var pixels = new Color[tex.width * tex.height];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = color;
			}
			// The fill only reaches the GPU once the caller calls Apply.
			tex.SetPixels(pixels);
		}
	}
}
