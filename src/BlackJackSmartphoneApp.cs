/*
 * Runs a blackjack game in its own additively loaded scene, which stays loaded between openings so
 * the game persists. The first OnOpen loads the scene and takes the BlackJackBridge from a root
 * object whose name starts with "@". Later openings reactivate those "@" roots. OnClose waits
 * until the bridge reports it can close, then deactivates the "@" roots and moves every root to x
 * = 1000 instead of unloading the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BlackJackSmartphoneApp : SmartphoneApp {

	[Header("Black Jack")]
	public GameObject splash;
	public GameObject wait;

	private Scene _blackJackScene;
	private BlackJackBridge _bridge = null;

	public override IEnumerator OnOpen(string deeplink)
	{
		splash.SetActive(true);
		wait.SetActive(false);

		yield return new WaitForEndOfFrame();

		_blackJackScene = SceneManager.GetSceneByName("BlackJackScene");

		// to keep the game persistent lets create a global scene
		if (!_blackJackScene.isLoaded)
		{
			AsyncOperation ao = SceneManager.LoadSceneAsync("BlackJackScene", LoadSceneMode.Additive);
			// wait until app is ready
			while (!ao.isDone)
			{
				yield return new WaitForEndOfFrame();
			}
			
			_blackJackScene = SceneManager.GetSceneByName("BlackJackScene");
			foreach(var go in _blackJackScene.GetRootGameObjects())
			{
				if (go.name.StartsWith("@"))
				{
					_bridge = go.GetComponent<BlackJackBridge>();
					if (_bridge) break;
				}
			}
		}
		else
		{
			// activate all appspace gameobjects 
			foreach(var go in _blackJackScene.GetRootGameObjects())
			{
				if (go.name.StartsWith("@")){
					go.SetActive(true);
				}
				// Undoes the x = 1000 offset that OnClose gives every root object.
				go.transform.position = Vector3.zero;
			}
		}

		splash.SetActive(false);
	}

	public override IEnumerator OnClose()
	{
		// wait to close app if blocked by game status
		while(!IsReadyToClose())
		{
			wait.SetActive(true);
			yield return new WaitForEndOfFrame();
		}
		wait.SetActive(false);
		splash.SetActive(true);

		yield return new WaitForEndOfFrame();

		foreach(var go in _blackJackScene.GetRootGameObjects())
		{
			if (go.name.StartsWith("@")){
				go.SetActive(false);
			}
			go.transform.position = new Vector3(1000,0,0);
		}
	}

	/// <summary>
	/// While the app is in the background, it counts as busy as long as the bridge reports an
	/// active game; without a bridge, the base class decides.
	/// </summary>
	public override bool BackgroundBusyState()
	{
		if (_bridge)
		{
			return _bridge.IsGameActive();
		}
		return base.BackgroundBusyState();
	}

	private bool IsReadyToClose()
	{
		if (_bridge == null) return true;

		return _bridge.IsCloseReady();
	}
}
