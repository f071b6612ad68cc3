using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for every phone app. InitApp must run first, since other members use os.
/// </summary>
public class SmartphoneApp : MonoBehaviour {

	public string appid;
	public string appTitle;
	public bool hiddenApp;
	public Sprite icon;

	public bool disableWallpaper;

	public RectTransform rootUI;
	protected SmartphoneOS os;

	/// <summary>
	/// Overrides must call base so os is set before it is used.
	/// </summary>
	public virtual void InitApp(SmartphoneOS osReference) {
		os = osReference;
	}

	/// <summary>
	/// This controls the machine's back button... when guest OS back button is clicked, it'll check here
	/// if app event is handled or not. If not, sends AppInput.BACK to this app's OnInput()
	/// </summary>
	public virtual bool BackButtonState() { return false; }

	/// <summary>
	/// Gets the current header app name
	/// </summary>
	public virtual string AppTitleState() { return appTitle; }

	/// <summary>
	/// running heavy background processess?
	/// Indicates on app icon, and also stops the app from closing.
	/// </summary>
	public virtual bool BackgroundBusyState() { return false; }

	/// <summary>
	/// Set if an app is interesting e.g. new readable news
	/// </summary>
	public virtual int BadgeCountState() { return 0; }

	/// <summary>
	/// Use this for games that shouldn't be interrupted by cloud sync, such as SlotApp or GameApp.
	/// If true, app will force close when all sync events complete.
	/// </summary>
	public virtual bool BlockingDataSync() { return false; }

	/// <summary>
	/// Returns notification info for native notification plugins
	/// </summary>
	public virtual SmartphoneOS.NATIVE_NOTIFICATION_INFO NativeNotificationInfo()
	{
		// Star is the default icon; NewsApp replaces it with Event.
		return new SmartphoneOS.NATIVE_NOTIFICATION_INFO() {
			appid = appid,
			title = appTitle,
			icon = Assets.SimpleAndroidNotifications.Enums.NotificationIcon.Star
		};
	}

	/// <summary>
	/// InputUI events... HOME, BACK, SELECT
	/// </summary>
	public virtual void OnInput(AppInput input) { }

	/// <summary>
	/// When the OS wants to perform a controller update
	/// </summary>
	public virtual void OnUpdate() { }

	/// <summary>
	/// When closed
	/// </summary>
	public virtual IEnumerator OnClose() { yield return null; }

	/// <summary>
	/// When opened
	/// </summary>
	public virtual IEnumerator OnOpen(string deeplink) { yield return null; }

	/// <summary>
	/// save state
	/// </summary>
	public virtual SmartphoneOS.APP_SYNC_DATA OnExportData() {
		// Returns a new object at version 0 on every call; subclasses cache the first one so
		// versions accumulate.
		return new SmartphoneOS.APP_SYNC_DATA() {
			appid = appid,
			version = 0,
			jsonData = string.Empty
		};
	}

	/// <summary>
	/// When powering off, ensure final state is correct, such as pausing any performance heavy actions, or skip to end states.
	/// </summary>
	public virtual void OnShutdown() { }

	/// <summary>
	/// Import synced save state
	/// </summary>
	public virtual void OnImportData(SmartphoneOS.APP_SYNC_DATA appdata) { }

	/// <summary>
	/// Sync complete
	/// </summary>
	public virtual void OnSyncComplete( SmartphoneOS.APP_SYNC_DATA appdata ) { }
	
	/// <summary>
	/// Updates local version number, and broadcasts new version number to OS
	/// This state is then used to sync with cloud in case of conflicts.
	/// </summary>
	protected void NotifyDataChange(SmartphoneOS.APP_SYNC_DATA appData = null)
	{
		// With null appData only the OS is notified; no version, appid or timestamp changes.
		if(appData != null) {
			// Three changes from version 0 leave version 3, which is compared when syncs conflict.
			appData.version += 1;
			appData.appid = appid;
			appData.timestamp = TimerUtil.GetCurrentUnixTimestampMillis();
		}

		os.NotifyDataChange(appid);
	}
}
