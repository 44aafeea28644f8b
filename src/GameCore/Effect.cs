/*
 * Plays its sound when enabled and recycles its transform once lifetime seconds have elapsed.
 */
namespace GameCore
{
	using UnityEngine;

	public class Effect : Entity
	{
		public string soundId;
		public float lifetime = 10;
		void OnEnable()
		{
			Util.PlaySound(this.soundId, transform.position);
		}
		void Update()
		{
			this.lifetime -= Time.deltaTime;
			if (this.lifetime <= 0)
			{
				this.transform.Recycle();
			}
		}
	}
}
