/*
 * Passes the result of CxApi.Ads.HasAd to TriggerActivation on every condition check.
 */
using LordaRel;
using UnityEngine;

namespace LordaRel
{
	public class AdCachedCheck : CheckBase
	{
		
		protected override void CheckCondition()
		{
			TriggerActivation(CxApi.Ads.HasAd());
		}
	}
}
