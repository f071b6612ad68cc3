using LordaRel;
using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Check if a build flag is set.
	/// </summary>
	public class BuildFlagCheck : CheckBase
	{
		public string buildFlagName;

		/// <summary>
		/// The buildFlagName field is passed as it stands, with no null or empty guard.
		/// </summary>
		protected override void CheckCondition()
		{
			TriggerActivation(CxApi.Settings.HasBuildFlag(buildFlagName));
		}
	}
}
