/*
 * Provides the phone's settings screen, which has three panels (main, wallpapers and power-off),
 * and ActivateRootUI shows exactly one of them. The sound toggle is stored in PlayerPrefs and
 * applied as the global listener volume. The chosen wallpaper is kept as a child index, shown on
 * the OS wallpaper image and saved as JSON through the sync hooks. Opening with the deep link
 * "exit" goes straight to the power-off panel, and the back input then returns home rather than to
 * the main panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsApp : SmartphoneApp {

	[Header("Settings App")]
	public GameObject root;
	public GameObject rootWallpapers;
	public GameObject rootExit;

	public Image osWallpaper;
	public Toggle toggleSound;

	private SmartphoneOS.APP_SYNC_DATA _data;
	private int _wallpaper;
	private SettingsState _state = new SettingsState();

	private bool _backToHome;

	public override void InitApp(SmartphoneOS osReference)
	{
		// A missing preference defaults to 1, so sound starts on.
		toggleSound.isOn = (PlayerPrefs.GetInt("_global_sound", 1) == 1);
		UpdateSoundMode(toggleSound.isOn);

		base.InitApp(osReference);
	}

	public override IEnumerator OnOpen(string deeplink)
	{
		// init ui
		InitWallpaperList(_wallpaper);

		// deep link
		if(!string.IsNullOrEmpty(deeplink) && deeplink.ToLower() == "exit") {
			_backToHome = true;
			ActivateRootUI(rootExit);
		} else {
			_backToHome = false;
			ActivateRootUI(root);
		}

		return base.OnOpen(deeplink);
	}

	public override IEnumerator OnClose()
	{
		// Resetting here makes the next open without the exit link start on the main panel.
		ActivateRootUI(root);
		return base.OnClose();
	}

	public override bool BackButtonState()
	{
		// special
		if(rootExit.activeSelf || rootWallpapers.activeSelf) return true;

		return false;
	}

	public override void OnInput(AppInput input)
	{
		if(input == AppInput.BACK) {
			// return home?
			if(_backToHome) os.ReturnHome();
			else ActivateRootUI(root); // else, just default menu
			return;
		}

		base.OnInput(input);
	}

	private void InitWallpaperList(int w)
	{
		for(var i=0;i<rootWallpapers.transform.childCount;i++) {
			var wp = rootWallpapers.transform.GetChild(i);

			// Each wallpaper child needs a child named "@@selected" and an Image, and an index
			// that matches no child marks none and leaves the OS wallpaper unchanged.
			wp.Find("@@selected").gameObject.SetActive(i == w);

			if(i == w) osWallpaper.sprite = wp.GetComponent<Image>().sprite;
		}
	}

	public void OnSelectWallpaper(GameObject wallpaper)
	{
		// The choice is the sibling position, so the third wallpaper gives 2, and reordering the
		// children changes what saved indexes mean.
		_wallpaper = wallpaper.transform.GetSiblingIndex();
		InitWallpaperList(_wallpaper);
		NotifyDataChange(_data);
	}

	private void ActivateRootUI(GameObject rootUI)
	{
		root.SetActive(false);
		rootWallpapers.SetActive(false);
		rootExit.SetActive(false);

		rootUI.SetActive(true);
	}

	public void OnClickWallpapers()
	{
		ActivateRootUI(rootWallpapers);
	}

	public void OnClickPowerOff(bool confirm)
	{
		if(confirm) {
			// off
			os.PowerOff();
		} else {
			ActivateRootUI(rootExit);
		}
	}

	public void OnClickPowerOffCancel()
	{
		ActivateRootUI(root);
	}

	public override SmartphoneOS.APP_SYNC_DATA OnExportData()
	{
		if(_data == null) _data = base.OnExportData();
		
		_state.wp = _wallpaper;
		// The index is always written, even at its default of 0, so the export is never an empty
		// string.
		_data.jsonData = _state.ExportJson();

		return _data;
	}

	public override void OnImportData(SmartphoneOS.APP_SYNC_DATA appdata)
	{
		if(_data == null) _data = base.OnExportData();
		_data.CopyFrom(appdata);

		if(!string.IsNullOrEmpty(_data.jsonData)) {
			// restore
			_state.ImportJson(_data.jsonData);

			// apply
			_wallpaper = _state.wp;
			InitWallpaperList(_wallpaper);
		}
	}

	public void OnSoundChange()
	{
		PlayerPrefs.SetInt("_global_sound", (toggleSound.isOn?1:0));
		PlayerPrefs.Save();

		UpdateSoundMode(toggleSound.isOn);
	}

	private void UpdateSoundMode(bool isOn)
	{
		AudioListener.volume = isOn?1:0;
	}

	private class SettingsState : DataObject {
		public int wp;
	}

}
