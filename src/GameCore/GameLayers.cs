/*
 * Wraps Unity layers looked up by name, giving each an index and a bit mask, plus Nothing and All
 * masks; CombinedLayer ORs several into one mask, and both convert implicitly to int and
 * LayerMask.
 */
using UnityEngine;
namespace GameCore {
	public class GameLayers {
		public static GameLayers Nothing;
		public static GameLayers All;
		public static GameLayers Default;
		public static GameLayers UI;
		public static GameLayers Character;
		public static GameLayers Obstacle;
		public static GameLayers Floor;
		public static GameLayers Effect;

		static GameLayers() {
			// Nothing and All set only the mask, so their index stays 0.
			Nothing = new GameLayers() { m_value = 0 };
			All = new GameLayers() { m_value = ~0 };
			Default = new GameLayers("Default");
			UI = new GameLayers("UI");
			Character = new GameLayers("Character");
			Obstacle = new GameLayers("Obstacle");
			Floor = new GameLayers("Floor");
			Effect = new GameLayers("Effect");
		}

		private GameLayers() { }
		public GameLayers(string layerName) { m_index = LayerMask.NameToLayer(layerName); }
		int m_index;

		//rare case
		int? m_value;
		public int index => m_index;
		/// <summary>
		/// The stored mask wins when set, otherwise the bit for the index, e.g. index 8 gives 256.
		/// </summary>
		public int value => m_value ?? 1 << m_index;

		public static LayerMask IndexToLayerMask(int index) {
			return 1 << index;
		}

		public class CombinedLayer {
			public CombinedLayer(params GameLayers[] layers) {
				foreach (var item in layers) {
					// Goes through the implicit int conversion, so each layer's mask is ORed in.
					value |= item;
				}
			}

			[Property]
			public int value { get; private set; }
			public bool Contains(int layer) => ((LayerMask)this).ContainsFlag(layer);
			public static implicit operator int(CombinedLayer combine) => combine.value;
			public static implicit operator LayerMask(CombinedLayer combine) => combine.value;
		}
		public static implicit operator int(GameLayers gameLayer) => gameLayer.value;
		public static implicit operator LayerMask(GameLayers combine) => combine.value;
	}
}
