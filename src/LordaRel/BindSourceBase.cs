/*
 * Each frame, Update calls the overridable UpdateBindValues hook, where subclasses push float, int
 * or string values to a target GameObject through BindingUtil.
 */
using UnityEngine;

namespace LordaRel{
	public class BindSourceBase : MonoBehaviour {

		protected virtual void UpdateBindValues(){
			
		}

		/// <summary>
		/// These overloads only forward to the matching BindingUtil call.
		/// </summary>
		protected void UpdateBindValue(float val, GameObject bindWith){
			BindingUtil.UpdateBindValue (val, bindWith);
		}
		protected void UpdateBindValue(int val, GameObject bindWith){
			BindingUtil.UpdateBindValue (val, bindWith);
		}
		protected void UpdateBindValue(string val, GameObject bindWith){
			BindingUtil.UpdateBindValue (val, bindWith);
		}

		void Update(){
			UpdateBindValues ();
		}
		
	}
}
