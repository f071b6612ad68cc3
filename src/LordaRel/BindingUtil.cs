/*
 * Each overload gets every component on bindWith that implements IBindingReceiver and calls its
 * method for that value's type, so one call reaches all receivers on the object; an object with no
 * receivers gets nothing.
 */
using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Hands a bound value to every IBindingReceiver on a GameObject.
	/// </summary>
	public static class BindingUtil
	{
		public static void UpdateBindValue(float val, GameObject bindWith)
		{
			foreach (var receiver in bindWith.GetComponents<IBindingReceiver>()) receiver.UpdateFloatBindValue(val);
		}

		public static void UpdateBindValue(int val, GameObject bindWith)
		{
			foreach (var receiver in bindWith.GetComponents<IBindingReceiver>()) receiver.UpdateIntBindValue(val);
		}

		public static void UpdateBindValue(string val, GameObject bindWith)
		{
			foreach (var receiver in bindWith.GetComponents<IBindingReceiver>()) receiver.UpdateStringBindValue(val);
		}
	}
}
