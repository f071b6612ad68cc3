/*
 * Runs the in-phone news feed. AddNews puts each story at the front of a list capped at five, and
 * PopulateNews rebuilds the UI from that list, reusing the template item for the first, featured
 * story and cloning it for the rest. The featured story's scene is loaded additively. Its root
 * objects are switched off on close and switched back on when the same scene is featured again.
 * Stories that arrive while another app is current raise the badge count and send a notification
 * until the app is opened, and the list is saved as JSON through the export and import hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NewsApp : SmartphoneApp {

	[Header("News App")]
	public NewsListItem listTemplate;

	private int _byteCoins;
	private bool _notified;
	private const int MAX_LIST = 5;

	private List<NEWS_ITEM_DATA> _news = new List<NEWS_ITEM_DATA>();
	private NEWS_ITEM_STATE _state = new NEWS_ITEM_STATE();
	private Scene _featuredStream;

	private int _unseenNews = 0;

	public override void InitApp(SmartphoneOS osReference)
	{
		base.InitApp(osReference);
		PopulateNews();
	}

	public override int BadgeCountState()
	{
		return _unseenNews;
	}

	public override IEnumerator OnOpen(string deeplink)
	{
		// Opening the app counts as seeing the news, so the badge clears.
		_unseenNews = 0; // no new news
		PopulateNews();
		
		// start news @ top
		listTemplate.transform.parent.GetComponent<RectTransform>().offsetMin = Vector2.zero;

		return base.OnOpen(deeplink);
	}

	public override IEnumerator OnClose()
	{
		// Switching off the scene roots pauses the stream, and LoadStreamingService switches them
		// back on if the same scene is still featured.
		if(_featuredStream.IsValid()) {
			// make sure app is paused
			var objs = _featuredStream.GetRootGameObjects();
			foreach(var obj in objs) obj.SetActive(false);
		}

		return base.OnClose();
	}

	public override SmartphoneOS.NATIVE_NOTIFICATION_INFO NativeNotificationInfo()
	{
		var nni = base.NativeNotificationInfo();
		nni.icon = Assets.SimpleAndroidNotifications.Enums.NotificationIcon.Event;
		nni.message = "Breaking News";
		return nni;
	}

	private SmartphoneOS.APP_SYNC_DATA _data;

	public override SmartphoneOS.APP_SYNC_DATA OnExportData()
	{
		// The same sync object is kept and returned each time, so the version that
		// NotifyDataChange bumps stays on it.
		if(_data == null) _data = base.OnExportData();

		// state
		if(_news.Count > 0) {
			// The state holds the live list itself, so later changes to _news appear in the next
			// export.
			_state.news = _news;
			_data.jsonData = _state.ExportJson();
		} else {
			// new save state
			_data.jsonData = string.Empty;
		}
		return _data;
	}

	public override void OnImportData(SmartphoneOS.APP_SYNC_DATA appdata)
	{
		if(_data == null) _data = base.OnExportData();
		_data.CopyFrom(appdata);

		// An empty payload leaves the current list as it is.
		if(!string.IsNullOrEmpty(_data.jsonData)) {
			_state.ImportJson(_data.jsonData);
			_news = _state.news;
		}
	}

	private class NEWS_ITEM_STATE : DataObject {
		public List<NEWS_ITEM_DATA> news;
	}

	private IEnumerator LoadStreamingService(string sceneName, NewsListItem li)
	{
		// always turn off featured stream
		li.streamRenderer.gameObject.SetActive(false);

		// If the requested scene is already loaded, its roots are switched back on and the
		// renderer is shown without reloading.
		if(_featuredStream.IsValid() && _featuredStream.isLoaded) {
			if(_featuredStream.name == sceneName) {
				// already loaded
				var objs = _featuredStream.GetRootGameObjects();
				foreach(var obj in objs) obj.SetActive(true);
				li.streamRenderer.gameObject.SetActive(true);

				yield break;
			}

			// remove old scene
			var remSceneAO = SceneManager.UnloadSceneAsync(_featuredStream);
			while(!remSceneAO.isDone) yield return new WaitForEndOfFrame();
		}

		// new scene?
		if(!string.IsNullOrEmpty(sceneName)) {
			// load scene
			var asyncOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
			// The handle is stored as soon as the load starts, and the renderer is shown only once
			// the load operation is done.
			_featuredStream = SceneManager.GetSceneByName(sceneName);

			while(!asyncOp.isDone) yield return new WaitForEndOfFrame();
			li.streamRenderer.gameObject.SetActive(true);
		}
	}

	private void ClearNewsList()
	{
		// delete all but first
		var list = listTemplate.transform.parent;
		// Destroy takes effect after the current frame, so childCount stays fixed and the index
		// loop reaches every old item, while child 0, the template, is only hidden.
		for(var i=0;i<list.childCount;i++) {
			if(i == 0) {
				list.GetChild(i).gameObject.SetActive(false);
				continue;
			}
			Destroy(list.GetChild(i).gameObject);
		}
	}

	private void PopulateNews()
	{
		ClearNewsList();

		var index = 0;
		foreach(var n in _news) {
			var nitem = CreateListItem(index, n);
			nitem.AttachNews(n, index == 0);

			// Only the featured story drives the stream, so an empty list starts no load and
			// leaves any previous scene alone.
			if(index == 0) StartCoroutine(LoadStreamingService(n.scene, nitem));
			index += 1;
		}
	}

	private NewsListItem CreateListItem(int i, NEWS_ITEM_DATA n)
	{
		if(i == 0) {
			// featured
			listTemplate.gameObject.SetActive(true);
			return listTemplate;
		}

		// not featured
		return Instantiate(listTemplate, listTemplate.transform.parent);
	}

	public void AddNews(string title, string story, string streamingScene, string tag = null)
	{
		var reNotifyDelay = 0f;

		var item = new NEWS_ITEM_DATA();
		item.t = title;
		item.s = story;
		item.scene = streamingScene;
		item.tg = string.IsNullOrEmpty(tag)?string.Empty : tag;

		_news.Insert(0, item);
		// For example, adding a sixth story drops the oldest one from the end.
		while(_news.Count > MAX_LIST) {
			_news.RemoveAt(_news.Count-1);
		}

		// Once the OS wait and app-switch callbacks run, the list is rebuilt if this app is
		// current, and otherwise the badge grows by one and a notification is sent.
		os.WaitSeconds(reNotifyDelay, () => {
			os.WaitForAppSwitch(() => {
				// is in this app?
				if(!os.IsCurrentApp(appid)) {
					// unseen news
					_unseenNews += 1;

					// notify
					os.SendNotification(appid, "Breaking News");
					return;
				}

				// update UI
				PopulateNews();
			});
		});

		// save
		NotifyDataChange(_data);
	}
}

/// <summary>
/// NewsListItem shows t, upper-cased, as the title and s as the story.
/// </summary>
public class NEWS_ITEM_DATA {
	public string t, s, scene, tg;
}
