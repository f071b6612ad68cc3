using LordaRel;
using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Check if this is the first session
	/// </summary>
	public class IsFirstSessionCheck : CheckBase
	{
		protected override void CheckCondition()
		{
			// Until init is done, nothing is reported, neither true nor false.
			if (CxApi.IsInitDone()) { TriggerActivation(CxApi.IsFirstSession()); }
		}
	}
}
