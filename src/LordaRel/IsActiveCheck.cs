using System;
using LordaRel;
using UnityEngine;
using TimeSpan = System.TimeSpan;

namespace LordaRel
{
	/// <summary>
	/// Check if an object is active.
	/// </summary>
	public class IsActiveCheck : CheckBase
	{
	    public GameObject objectToCheck;

		protected override void CheckCondition()
		{
	        // With no object assigned, TriggerActivation is never called.
	        if (objectToCheck != null)
	        {
				// activeSelf ignores inactive parents, unlike activeInHierarchy.
				TriggerActivation(objectToCheck.activeSelf);
			}
		}
	}
}
