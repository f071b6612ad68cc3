using LordaRel;
using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Check if play service is available.
	/// </summary>
	public class PlayServiceAvailableCheck : CheckBase
	{
		protected override void CheckCondition()
		{
			// Availability is queried anew on each check, not cached.
			TriggerActivation(CxApi.Play.IsAvailable());
		}
	}
}
