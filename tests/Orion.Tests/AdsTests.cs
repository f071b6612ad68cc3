/*
 * Drives the ad calls through the host's simulated frames and clock. A preloaded interstitial goes
 * from Loading to AdReady after one Host.Frame, and a shown ad stays active until simulated time
 * passes. The scene-ad test registers a scene built by a lambda and checks that the scene appears
 * only once the ad has ended. The theory sets the ad_settings variable and may buy a product
 * through OrionCloud with an approved purchase. It then compares the flags AdSettings reports,
 * joined by spaces.
 */
using System.Collections.Generic;
using LordaRel;
using LORDAVIO.Ads.API;
using LORDAVIO.Cloud.API;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// cxAds calls from a caller's code, and the ad flags AdSettings takes from the
	/// "ad_settings" variable and the amount spent.
	/// </summary>
	public class AdsTests : ApiTest
	{
		[Fact]
		public void InterstitialLoadsAndShows()
		{
			cxAds.PreloadInterstitial();
			Assert.Equal(AdState.Loading, cxAds.GetInterstitialState());
			Host.Frame();
			Assert.Equal(AdState.AdReady, cxAds.GetInterstitialState());

			cxAds.ShowInterstitial();
			Assert.True(CxApi.Ads.IsAdActive());
			// After 1.5 seconds of host time the ad is no longer active and the interstitial is
			// back to NoAd.
			Host.Wait(1.5f);
			Assert.Equal((false, AdState.NoAd), (CxApi.Ads.IsAdActive(), cxAds.GetInterstitialState()));
		}

		[Fact]
		public void SceneAdShowsThenTheSceneLoads()
		{
			Host.RegisterScene("next", () => new GameObject("Next"));
			cxAds.PreloadSceneAd();
			Host.Frame();
			cxAds.ShowSceneAd("next");
			Host.Frame();
			Assert.True(CxApi.Ads.IsAdActive());
			// One frame after ShowSceneAd the ad is up and the scene's object Next does not exist
			// yet, so the load waits for the ad; Until then polls until Next appears.
			Assert.Null(Host.Find("Next"));
			Until(() => Host.Find("Next") != null);
			Assert.False(CxApi.Ads.IsAdActive());
		}

		/// <summary>
		/// The rows read as follows. With no OrionCloud, every listed flag holds. With OrionCloud
		/// and nothing spent, only the listed ones hold. After a purchase all flags drop except a
		/// name marked with *, as rewarded* in the last row keeps rewarded.
		/// </summary>
		[Theory]
		[InlineData("start,resume,exit,rewarded", false, false, "start resume exit rewarded")]
		[InlineData("exit", true, false, "exit")]
		[InlineData("start,resume,exit,rewarded", true, true, "")]
		[InlineData("start,rewarded*", true, true, "rewarded")]
		public void AdFlagsFollowAdSettingsUntilSomethingIsSpent(string adSettings, bool cloud, bool spent, string supported)
		{
			SetVariable("ad_settings", adSettings);
			if (cloud)
			{
				OrionCloud oc = new GameObject("OrionCloud").AddComponent<OrionCloud>();
				if (spent)
				{
					// Products are polled until loaded, then the next purchase is approved so that
					// buying coins_10 goes through Ok with its success and failure callbacks.
					oc.LoadProducts(null, null);
					Until(() => oc.products != null);
					UnityPurchasing.ApproveNextPurchase();
					Ok<CloudIapProduct>((ok, fail) => oc.PurchaseProduct(oc.GetLoadedProduct("coins_10"), ok, fail));
				}
			}

			List<string> flags = new List<string>();
			if (AdSettings.SupportsStartAd()) flags.Add("start");
			if (AdSettings.SupportsResumeAd()) flags.Add("resume");
			if (AdSettings.SupportsExitAd()) flags.Add("exit");
			if (AdSettings.SupportsRewardedAd()) flags.Add("rewarded");
			Assert.Equal(supported, string.Join(" ", flags));
		}
	}
}
