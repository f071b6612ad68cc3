// Stands in for the Mirelix slot machine: plain, a spin runs for a while and then stops.
using System.Collections;
using UnityEngine;

namespace Mirelix
{
	public class SlotController : MonoBehaviour
	{
		public float spinTime = 2f;
		public bool slotSpinning;

		/// <summary>
		/// Ignored while a spin runs.
		/// </summary>
		public void Spin()
		{
			if (!slotSpinning)
			{
				StartCoroutine(_Spin());
			}
		}

		private IEnumerator _Spin()
		{
			slotSpinning = true;
			Debug.Log("Slot spinning");
			yield return new WaitForSeconds(spinTime);
			slotSpinning = false;
			Debug.Log("Slot stopped");
		}
	}
}
