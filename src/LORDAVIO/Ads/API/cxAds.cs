using System;
using LordaRel;
using System.Collections;
using UnityEngine;
using CX.Internal;

namespace LORDAVIO.Ads.API
{
    /// <summary>
    /// Offers access to Unity in-game Ads
    /// </summary>
    public static class cxAds
    {
        /// <summary>
        /// The layout-ad methods are empty, kept so existing callers still compile.
        /// </summary>
        [Obsolete("PreloadLayoutAd is depreciated and will be removed in LordaRel 3.")]
        public static void PreloadLayoutAd(LayoutAdType type)
        {
            
        }

        [Obsolete("PreloadLayoutAd is depreciated and will be removed in LordaRel 3.")]
        public static AdState GetLayoutAdState(LayoutAdType type)
        {
            // _cornerAdState is never assigned in this class, so this returns NoAd.
            return _cornerAdState;
        }

        static AdState _cornerAdState = AdState.NoAd;
        static bool _showing = false;

        static Coroutine StartCoroutine(IEnumerator r)
        {
            return InternalUtil.GetRuntimeBehaviour().StartCoroutine(r);
        }


        [Obsolete("PreloadLayoutAd is depreciated and will be removed in LordaRel 3.")]
        public static void ShowLayoutAd(LayoutAdType type)
        {
            
        }

        [Obsolete("PreloadLayoutAd is depreciated and will be removed in LordaRel 3.")]
        public static void CloseLayoutAd(LayoutAdType type)
        {
        
        }

        /// <summary>
        /// Preload an interstitial AD
        /// </summary>
        public static void PreloadInterstitial()
        {
            CxApi.Ads.CacheAd();
        }

        /// <summary>
        /// Show an interstitial ad that was previously loaded
        /// </summary>
        /// <param name="useCooldown">True to honor the cooldown timer for when to
        /// show an interstitial</param>
        public static void ShowInterstitial(bool useCooldown=true)
        {
            CxApi.Ads.ShowAd(useCooldown);
        }

        /// <summary>
        /// Determine the state of an interstitial ad
        /// </summary>
        /// <returns>The interstitial state</returns>
        public static AdState GetInterstitialState()
        {
            // Loading is tested first, so a request still loading reports Loading even if HasAd is
            // also true.
            if (CxApi.Ads.IsLoadingAd()) return AdState.Loading;
            else if (CxApi.Ads.HasAd()) return AdState.AdReady;
            return AdState.NoAd;
        }

        /// <summary>
        /// Get the interstitial cooldown in seconds for when an ad is allowed to show
        /// </summary>
        /// <returns>The interstitial cooldown in seconds</returns>
        public static float GetInterstitialCooldown()
        {
            return CxApi.Ads.GetRemainingCooldown();
        }

        /// <summary>
        /// Preload a scene ad.
        /// </summary>
        /// <param name="adDisplay"></param>
        public static void PreloadSceneAd(AdDisplayMode adDisplay=AdDisplayMode.Current)
        {
            // The cast relies on AdDisplayMode and PrepareExperienceAdMode having matching
            // underlying values.
            CxApi.Ads.PrepareExperienceAd((PrepareExperienceAdMode)adDisplay);
        }

        /// <summary>
        /// Display a scene ad and load the next scene.
        /// </summary>
        public static void ShowSceneAd(string nextScene, bool useCooldown=true)
        {
            // Loading of nextScene is handed to the ads service together with the cooldown flag.
            CxApi.Ads.LoadExperienceAdAsync(nextScene, useCooldown);
        }
    }
}
