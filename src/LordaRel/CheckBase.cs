using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Checks its condition every frame; the condition activates or deactivates the targets.
	/// </summary>
	public abstract class CheckBase : MonoBehaviour
	{
		public GameObject[] targets;

		protected abstract void CheckCondition();

		void Update()
		{
			CheckCondition();
		}

		protected void TriggerActivation(bool active)
		{
			foreach (var target in targets)
			{
				target.SetActive(active);
			}
		}
	}
}
