// Stand-in for the outside ad service (BA.Ads.Polymer): shows no ad; it logs the placement and reports the
// rewarded ad as watched to the end.
using System;
using UnityEngine;

namespace BA.Ads.Polymer
{
	public class PolymerAds
	{
		public bool isRewardAdReady => true;

		public void ShowRewardAd(string placement, Action onSuccess)
		{
			Debug.Log("Reward ad shown: " + placement);
			onSuccess?.Invoke();
		}
	}
}
