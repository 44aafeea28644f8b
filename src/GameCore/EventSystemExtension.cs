using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore {
	public static class EventSystemExtension {
		/// <summary>
		/// Everything the event system's raycasters hit at the screen point, nearest first.
		/// </summary>
		public static List<RaycastResult> RaycastAll(this EventSystem eventSystem, Vector2 screenPos) {
			var results = new List<RaycastResult>();
			eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = screenPos }, results);
			return results;
		}
	}
}
