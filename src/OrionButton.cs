/*
 * Holds references to a button's highlight image, icon image and label, and has no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrionButton : MonoBehaviour {

	public Image highlight;
	public Image icon;
	public Text text;
}
