/*
 * Each frame, replaces the exact text "LEVEL 1" on this Text with "PLAY".
 */
using CX.Privacy.Behaviours;
using UnityEngine;
using UnityEngine.UI;

public class PatchLevelNr : MonoBehaviour
{			
	private Text txt;
	
	void Start()
	{	
		txt = GetComponent<Text>();
	}
	void Update()
	{
		if( txt.text == "LEVEL 1"){
			txt.text = "PLAY";
		}
	}
}
