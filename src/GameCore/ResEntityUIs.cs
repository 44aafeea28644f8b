/*
 * Each property loads the prefab at Entity/UI/ plus its own name, which CallerMemberName supplies,
 * and returns that prefab's component of the requested type.
 */
using System.Runtime.CompilerServices;
using UnityEngine;



namespace GameCore {
	public class ResEntityUIs {
		public static RectTransform Card               => Get<RectTransform>();
		public static RectTransform CardSelectorElem   => Get<RectTransform>();
		
		
		protected static T Get<T>([CallerMemberName] string id = null) where T : Component =>
				Res.GetPrefab($"Entity/UI/{id}", true).GetComponent<T>();
	}
}
