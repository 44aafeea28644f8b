/*
 * Publishes the last-awakened StandaloneInputModule so other code can read its per-pointer event
 * data, keyed by pointer id.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
	public class TELVIRIXInputModule : StandaloneInputModule
	{
		public static TELVIRIXInputModule main { get; private set; }

		public static Dictionary<int, PointerEventData> GetPointerEventDatas()
		{
			return main?.m_PointerData;
		}

		protected override void Awake()
		{
			base.Awake();

			forceModuleActive = true;

			main = this;
		}
	}
}
