using LordaRel;
using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Check if play service is signed in.
	/// </summary>
	public class PlayServiceSignedInCheck : CheckBase
	{
		protected override void CheckCondition()
		{
			// Reports the current sign-in state each time it runs.
			TriggerActivation(CxApi.Play.IsSignedIn());
		}
	}
}
