/*
 * Looks up a material by name on one renderer or several. Among per-renderer materials the "
 * (Instance)" suffix is removed before comparing, while shared materials must match exactly; a
 * miss returns null.
 */
using System;

using UnityEngine;

namespace GameCore
{
	public static class RendererExtension
	{
		public static Material FindMaterial(this Renderer renderer, string name)
		{
			return Array.Find(renderer.materials, x =>
			{
				var instanceString = " (Instance)";
				return x.name.Replace(instanceString, "") == name;
			});
		}
		public static Material FindMaterial(this Renderer[] renderers, string name)
		{
			foreach (var renderer in renderers)
			{
				foreach (var mat in renderer.materials)
				{
					var instanceString = " (Instance)";
					if (mat.name.Replace(instanceString, "") == name)
					{
						return mat;
					}
				}
			}
			return null;
		}
		public static Material FindSharedMaterial(this Renderer renderer, string name)
		{
			return Array.Find(renderer.sharedMaterials, x => x.name == name);
		}
	}

}
