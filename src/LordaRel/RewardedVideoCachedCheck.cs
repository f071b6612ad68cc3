/*
 * Passes the result of CxApi.Ads.HasRewardedVideo to TriggerActivation on every condition check.
 */
using LordaRel;
using UnityEngine;

namespace LordaRel
{
	public class RewardedVideoCachedCheck : CheckBase
	{
		protected override void CheckCondition()
		{
			TriggerActivation(CxApi.Ads.HasRewardedVideo());
		}
	}
}
