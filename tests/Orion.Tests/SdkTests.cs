/*
 * Checks the SDK's condition components, which switch their targets on or off as their condition
 * changes from frame to frame. Also covered: the bind source-to-receiver path that eases an image
 * fill, the play service's answers, and the first-session and update-session flags. Check and
 * Targets build each component with one fresh target and read four targets back as a tuple.
 */
using System;
using System.Collections.Generic;
using LordaRel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The SDK's check components, value binding and play service, and its session kinds.
	/// </summary>
	public class SdkTests : PhoneTest
	{
		[Theory]
		[InlineData(typeof(PlayServiceAvailableCheck), true)]
		[InlineData(typeof(PlayServiceSignedInCheck), false)]
		[InlineData(typeof(IsFirstSessionCheck), true)]
		[InlineData(typeof(IsUpdateSessionCheck), false)]
		[InlineData(typeof(DidShowStartMessageCheck), false)]
		[InlineData(typeof(RewardedVideoCachedCheck), false)]
		public void CheckSetsItsTargetsFromItsCondition(Type check, bool active)
		{
			GameObject target = new GameObject("Target");
			// The target starts in the opposite state, so only the check's own update can make the
			// assertion pass.
			target.SetActive(!active);
			((CheckBase)new GameObject("Check").AddComponent(check)).targets = new[] { target };
			Host.Frame();
			Assert.Equal(active, target.activeSelf);
		}

		[Fact]
		public void ChecksFollowTheirConditionsFrameByFrame()
		{
			GameObject watched = new GameObject("Watched");
			IsActiveCheck isActive = Check<IsActiveCheck>();
			isActive.objectToCheck = watched;
			BuildFlagCheck flag = Check<BuildFlagCheck>();
			flag.buildFlagName = "beta";
			BackButtonCheck back = Check<BackButtonCheck>();
			AdCachedCheck ad = Check<AdCachedCheck>();
			Host.Frame();
			// On the first frame only the watched object is active. After hiding it, adding the
			// beta flag, caching an ad and pressing Escape, all four targets flip.
			Assert.Equal((true, false, false, false), Targets(isActive, flag, back, ad));

			watched.SetActive(false);
			CxApi.Settings.BuildProfile.buildFlags = new[] { "beta" };
			CxApi.Ads.CacheAd();
			Host.Key(KeyCode.Escape);
			Host.Frame();
			Assert.Equal((false, true, true, true), Targets(isActive, flag, back, ad));
			// Escape counts for one frame only, so the back-button target turns off again on the
			// next frame.
			Host.Frame();
			Assert.False(back.targets[0].activeSelf);
		}

		[Fact]
		public void BoundValueEasesTheImageFill()
		{
			GameObject bar = new GameObject("Bar");
			bar.AddComponent<ImageFillBindReceiver>();
			Image image = bar.GetComponent<Image>();
			image.fillAmount = 0;
			new GameObject("Source").AddComponent<FillSource>().bar = bar;

			// The source pushes 1 every frame and the receiver eases toward it. Ten frames leave
			// the fill between 0.5 and 0.7, and 3 s more bring it within 0.01 of full.
			Host.Frames(10);
			Assert.InRange(image.fillAmount, 0.5f, 0.7f);
			Host.Wait(3);
			Assert.InRange(image.fillAmount, 0.99f, 1f);
		}

		[Fact]
		public void PlayServiceCallsAnswerFalse()
		{
			IPlayService service = CxApi.Play.provider;
			List<bool> answers = new List<bool>();
			service.OnSignIn += answers.Add;
			service.OnPostScore += answers.Add;
			service.OnUnlockAchievement += answers.Add;
			// Each call answers false through its event.
			service.SignIn();
			service.PostScore("best", 10);
			service.UnlockAchievement("first");
			Assert.Equal(new[] { false, false, false }, answers);
		}

		[Fact]
		public void SessionKindFollowsTheVersionTheLastStartStored()
		{
			// A first start with no stored version is a first session, and a restart on the same
			// data is neither kind. A stored older version makes the next start an update session.
			Assert.Equal((true, false), (CxApi.IsFirstSession(), CxApi.IsUpdateSession()));
			Host.Reset(dataPath);
			Assert.Equal((false, false), (CxApi.IsFirstSession(), CxApi.IsUpdateSession()));

			PlayerPrefs.SetString("cx_app_version", "0.9.0");
			PlayerPrefs.Save();
			Host.Reset(dataPath);
			Assert.Equal((false, true), (CxApi.IsFirstSession(), CxApi.IsUpdateSession()));
		}

		static T Check<T>() where T : CheckBase
		{
			// Each check gets a single new GameObject as its target, active as Unity creates it.
			T check = new GameObject(typeof(T).Name).AddComponent<T>();
			check.targets = new[] { new GameObject(typeof(T).Name + "Target") };
			return check;
		}

		static (bool, bool, bool, bool) Targets(params CheckBase[] checks)
		{
			return (checks[0].targets[0].activeSelf, checks[1].targets[0].activeSelf, checks[2].targets[0].activeSelf, checks[3].targets[0].activeSelf);
		}

		/// <summary>
		/// A caller's bind source: pushes a full bar every frame.
		/// </summary>
		class FillSource : BindSourceBase
		{
			public GameObject bar;

			protected override void UpdateBindValues()
			{
				// Sent every frame, so the receiver's target value stays at 1.
				UpdateBindValue(1f, bar);
			}
		}
	}
}
