/*
 * Each property returns the sprite at Sprite/Icon/ plus its own property name, which
 * CallerMemberName supplies as the id.
 */
using System.Runtime.CompilerServices;
using UnityEngine;



namespace GameCore {
	public class ResSpriteIcons {
		public static Sprite Cancel   => Get();
		public static Sprite Confirm  => Get();
		public static Sprite Money    => Get();
		public static Sprite RewardAd => Get();


		protected static Sprite Get([CallerMemberName] string id = null) =>
				Res.GetSprite($"Sprite/Icon/{id}", true);
	}
}
