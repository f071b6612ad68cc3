// Stand-in for the ad network behind CxApi.Ads: no ads are fetched or drawn. Loading takes a
// frame; an ad "shows" (logged) for a moment of real time, then closes and starts the
// interstitial cooldown; a rewarded video raises OnReward when it closes.
using System;
using System.Collections;
using CX.Internal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LordaRel
{
	public static partial class CxApi
	{
		static partial void InitAds()
		{
			Ads.Reset();
		}

		public static class Ads
		{
			const float ShowSeconds = 1f;
			const float CooldownSeconds = 60f;
			const int RewardAmount = 1;

			static bool _hasAd, _loadingAd, _hasVideo, _loadingVideo, _active;
			static float _cooldownEnd;

			public static event Action<int> OnReward;

			internal static void Reset()
			{
				_hasAd = _loadingAd = _hasVideo = _loadingVideo = _active = false;
				_cooldownEnd = 0f;
			}

			static void Run(IEnumerator routine)
			{
				InternalUtil.GetRuntimeBehaviour().StartCoroutine(routine);
			}

			public static void CacheAd()
			{
				Init();
				if (_hasAd || _loadingAd) return;
				_loadingAd = true;
				Run(Load(() => { _loadingAd = false; _hasAd = true; }));
			}

			public static bool HasAd() { Init(); return _hasAd; }
			public static bool IsLoadingAd() { Init(); return _loadingAd; }
			public static bool IsAdActive() { Init(); return _active; }

			public static bool CanShowAd()
			{
				Init();
				return Allowed(true);
			}

			static bool Allowed(bool useCooldown)
			{
				return _hasAd && !_active && (!useCooldown || GetRemainingCooldown() <= 0f);
			}

			public static float GetRemainingCooldown()
			{
				Init();
				return Math.Max(0f, _cooldownEnd - Time.realtimeSinceStartup);
			}

			public static void ShowAd(bool useCooldown = true)
			{
				Init();
				if (Allowed(useCooldown)) Run(ShowInterstitial());
			}

			public static void CacheRewardedVideo()
			{
				Init();
				if (_hasVideo || _loadingVideo) return;
				_loadingVideo = true;
				Run(Load(() => { _loadingVideo = false; _hasVideo = true; }));
			}

			public static bool HasRewardedVideo() { Init(); return _hasVideo; }

			public static bool CanShowRewardedVideo()
			{
				Init();
				return _hasVideo && !_active;
			}

			public static void ShowRewardedVideo()
			{
				if (!CanShowRewardedVideo()) return;
				_hasVideo = false;
				Run(Show("rewarded video", () => { if (OnReward != null) OnReward(RewardAmount); }));
			}

			public static void PrepareExperienceAd(PrepareExperienceAdMode mode)
			{
				CacheAd();
			}

			public static void LoadExperienceAdAsync(string scene, bool useCooldown)
			{
				Init();
				Run(ShowThenLoad(scene, useCooldown));
			}

			public static bool HasGetMoreGames() { return true; }

			public static void ShowGetMoreGames()
			{
				Init();
				if (!_active) Run(Show("more games", () => { }));
			}

			static IEnumerator Load(Action loaded)
			{
				yield return null;
				loaded();
			}

			static IEnumerator ShowInterstitial()
			{
				_hasAd = false;
				yield return Show("interstitial", () => { _cooldownEnd = Time.realtimeSinceStartup + CooldownSeconds; });
			}

			static IEnumerator ShowThenLoad(string scene, bool useCooldown)
			{
				if (Allowed(useCooldown)) yield return ShowInterstitial();
				SceneManager.LoadSceneAsync(scene);
			}

			static IEnumerator Show(string kind, Action closed)
			{
				_active = true;
				Debug.Log("[ads] showing " + kind);
				yield return new WaitForSecondsRealtime(ShowSeconds);
				_active = false;
				Debug.Log("[ads] closed " + kind);
				closed();
			}
		}
	}
}
