/*
 * Phone app that shows its game area while open. On close it saves through the scene's save
 * manager, if there is one, then hides the area.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WordgameApp : SmartphoneApp
{
	[Header("Word Game")]
	public GameObject appSpace;

	public override IEnumerator OnOpen(string deeplink)
	{
		appSpace.SetActive(true);
		return base.OnOpen(deeplink);
	}

	public override IEnumerator OnClose()
	{
		ZaldaTix.SaveManager sm = FindObjectOfType<ZaldaTix.SaveManager>();
		if (sm) sm.Save();

		appSpace.SetActive(false);
		return base.OnClose();
	}

}
