using LordaRel;
using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Check if the Back Button was pressed
	/// </summary>
	public class BackButtonCheck : CheckBase
	{
		/// <summary>
		/// GetKeyUp is true only in the frame the key is released.
		/// </summary>
		protected override void CheckCondition()
		{
			// Unity reports the Android back button as KeyCode.Escape.
			TriggerActivation(Input.GetKeyUp(KeyCode.Escape));
		}
	}
}
