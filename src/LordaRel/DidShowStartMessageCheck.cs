/*
 * Passes the result of CxApi.DidShowStartMessage to TriggerActivation on every condition check.
 */
using LordaRel;
using UnityEngine;

namespace LordaRel
{
	public class DidShowStartMessageCheck : CheckBase
	{
		
		protected override void CheckCondition()
		{
			TriggerActivation(CxApi.DidShowStartMessage());
		}
	}
}
