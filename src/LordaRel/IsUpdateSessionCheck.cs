/*
 * Passes CxApi.IsUpdateSession to TriggerActivation, but only once CxApi.IsInitDone is true;
 * otherwise nothing is triggered.
 */
using LordaRel;
using UnityEngine;

namespace LordaRel
{
	public class IsUpdateSessionCheck : CheckBase
	{
		
		protected override void CheckCondition()
		{
			if (CxApi.IsInitDone()) { TriggerActivation(CxApi.IsUpdateSession()); }
		}
	}
}
