/*
 * Renders a camera into a given RenderTexture, optionally through a temporary texture and the
 * sprite shader, and clears a RenderTexture to a color. Each swap of targetTexture or
 * RenderTexture.active is restored afterward.
 */
using UnityEngine;

namespace GameCore
{
	public static class RenderTextureExtension
	{

		public static void RenderTo(this Camera cam, RenderTexture rt)
		{
			if (cam == null) return;
			var last = cam.targetTexture;
			cam.targetTexture = rt;
			cam.Render();
			cam.targetTexture = last;
		}
		private static Material spriteDefaultMat = new Material(Shader.Find("Sprites/Default"));

		public static void BlitTo(this Camera cam, RenderTexture rt)
		{
			// The temporary texture matches rt's size and has a 24-bit depth buffer.
			var temp = RenderTexture.GetTemporary(rt.width, rt.height, 24, RenderTextureFormat.Default);
			temp.filterMode = FilterMode.Bilinear;

			cam.RenderTo(temp);
			Graphics.Blit(temp, rt, spriteDefaultMat);
			RenderTexture.ReleaseTemporary(temp);

		}
		public static void FillColor(this RenderTexture rt, Color color)
		{
			var last = RenderTexture.active;
			RenderTexture.active = rt;
			GL.Clear(true, true, color);
			RenderTexture.active = last;
		}
	}
}
