/*
 * Takes bound numbers as a target and eases the attached Image's fill amount toward the latest one
 * each frame; string values are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaRel{
	[RequireComponent(typeof(Image))]
	public class ImageFillBindReceiver : MonoBehaviour, IBindingReceiver {
		public float speed = 3;
		
		Image _im;

		private float targetVal;
		
		public float CurrentVal{
			get{
				return _im.fillAmount;
			}
			set{
				_im.fillAmount = value;
			}
		}

		void Awake () {
			_im = GetComponent<Image>();
		}

		public void UpdateFloatBindValue(float val){
			targetVal = val;
		}
		public void UpdateIntBindValue(int val){
			targetVal = val;
		}
		public void UpdateStringBindValue(string val){
			
		}

		void Update(){
			// Each frame covers deltaTime*speed of the remaining gap (e.g. 0.02*3 = 6%), and Lerp
			// clamps that fraction at 100%.
			CurrentVal = Mathf.Lerp (CurrentVal, targetVal, Time.deltaTime * speed);
		}
	}
}
