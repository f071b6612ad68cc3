/*
 * Wraps a slot machine game as a phone app. OnOpen shows the app space and looks up the
 * SlotController one frame later. OnClose shows a wait overlay while the slot is spinning, then
 * shows the splash for one frame before hiding everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirelix;

public class SlotsApp : SmartphoneApp {

	[Header("Slots")]
	public GameObject splash;
	public GameObject wait;
	public GameObject appSpace;

	private SlotController _slot;

	public override IEnumerator OnOpen(string deeplink)
	{
		appSpace.SetActive(true);
		splash.SetActive(false);
		wait.SetActive(false);

		yield return new WaitForEndOfFrame();
		_slot = FindObjectOfType<SlotController>();
	}

	public override IEnumerator OnClose()
	{
		while(!IsReadyToClose()) {
			wait.SetActive(true);
			yield return new WaitForEndOfFrame();
		}
		wait.SetActive(false);

		// hide
		splash.SetActive(true);
		yield return new WaitForEndOfFrame();

		appSpace.SetActive(false);
		splash.SetActive(false);
		wait.SetActive(false);
	}

	public override bool BackgroundBusyState()
	{
		return base.BackgroundBusyState();
	}

	private bool IsReadyToClose()
	{
		// If no controller was found, closing goes ahead at once.
		if(_slot && _slot.slotSpinning) return false;
		return true;
	}
}
