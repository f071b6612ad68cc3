/*
 * Builds the phone's home screen. InitApp maps each visible installed app, in the order the OS
 * returns them, onto the next pre-made icon slot under rootIcons and remembers that slot by app
 * id. A coroutine cycles a dot string that serves as the busy indicator, and each OnUpdate
 * rewrites every visible icon's title, sprite and badge from its app. Clicking an icon asks the OS
 * to open the app id stored on that icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LauncherApp : SmartphoneApp {
	[Header("Launched App")]
	public Transform rootIcons;

	private Dictionary<string, AppIcon> _icons = new Dictionary<string, AppIcon>();

	public override void InitApp(SmartphoneOS osReference)
	{
		base.InitApp(osReference);

		// hide all
		for(var i=0;i<rootIcons.childCount;i++) {
			rootIcons.GetChild(i).gameObject.SetActive(false);
		}

		// go through installed apps:
		var slot = 0;
		foreach(var app in osReference.GetInstalledApps()) {
			if(app.hiddenApp) continue;

			// There must be at least as many child slots as visible apps, and Dictionary.Add
			// throws if two visible apps share an app id.
			var ico = rootIcons.GetChild(slot).GetComponent<AppIcon>();
			ico.appId = app.appid;

			_icons.Add(app.appid, ico);
			slot += 1;
		}

		StartCoroutine(_BusyAnim());
	}

	private IEnumerator _BusyAnim()
	{
		// slight delay so icons are ready
		yield return new WaitForEndOfFrame();

		while(true) {
			yield return new WaitForSeconds(0.33f);
			
			_busyN += 1;
			// The count cycles 1, 2, 3, 0, giving ".", "..", "..." and an empty string, one step
			// every 0.33 seconds.
			if(_busyN >= 4) _busyN = 0;

			_busyT = string.Empty;
			for(var i=0;i<_busyN;i++) _busyT += ".";
		}
	}

	private int _busyN = 0;
	private string _busyT = string.Empty;

	public override void OnUpdate()
	{
		// go through installed apps:
		foreach(var app in os.GetInstalledApps()) {
			if(app.hiddenApp) continue; // do not show
			// The visible app set must still match the one seen in InitApp, because an app id with
			// no slot throws on lookup.
			UpdateIcon(app, _icons[app.appid]);
		}
	}

	private void UpdateIcon(SmartphoneApp app, AppIcon icon)
	{
		icon.txtAppTitle.text = app.appTitle;
		icon.imgIcon.sprite = app.icon;

		var needBadge = false;

		// A busy app shows the dots instead of its count, and a count of zero or less hides the
		// badge.
		if(app.BackgroundBusyState()) {
			icon.txtBadge.text = _busyT;
			needBadge = true;
		} else {
			var count = app.BadgeCountState();
			if(count > 0) {
				icon.txtBadge.text = string.Empty + app.BadgeCountState();
				needBadge = true;
			}
		}

		icon.badge.gameObject.SetActive(needBadge);

		// make sure visible
		if(!icon.gameObject.activeSelf) icon.gameObject.SetActive(true);
	}

	public void ClickIcon(GameObject theIcon)
	{
		os.OpenApp(theIcon.GetComponent<AppIcon>().appId);
	}


}
