/*
 * Exposes one PolymerAds client through static members once Awake has stored the component as
 * main; reward ads log an analytics event before showing and another after success, while the
 * editor skips the ad and reports success at once.
 */
using System;
using BA.Ads.Polymer;
using UnityEngine;

namespace GameCore
{
    public class AdsManager : MonoBehaviour
    {
        public static AdsManager main { get; private set; }

        private PolymerAds ads;

        public static bool isRewardAdReady => Application.isEditor || main.ads.isRewardAdReady;

        public static void ShowRewardAd(Action onSuccess)
        {
            if (Application.isEditor)
            {
                onSuccess?.Invoke();
                return;
            }

            AnalyTrack.ShowRewardedAds();

            main.ads.ShowRewardAd("rewarded", () =>
            {
                onSuccess?.Invoke();
                AnalyTrack.ShowRewardedAdsSuccess();
            });
        }

        private void Awake()
        {
            main = this;

            ads = new PolymerAds();
        }
    }
}
