/*
 * Hosts the BallBlaster game in the phone OS by instantiating a prefab under appSpace, and
 * destroys it on close or restart. While a game has started but not finished, the found
 * GameManager blocks data sync. Best score, shoot power and shoot speed live in a DataObject,
 * which goes to and from the OS sync record as JSON. Each setter notifies the OS of the change.
 */
using System.Collections;
using LordaRel;
using UnityEngine;
using UnityEngine.UI;

public class BytecoinMiningApp : SmartphoneApp {

	public class MINERGAME_STATE : DataObject
	{
		public int bs;
		public int p = 1;
		public float s = 0.1f;
	}
		
	[Header("Bytecoin Mining")]
	public GameObject appSpace;
	public GameObject prefabAppSpace;
	public GameObject rootGameOverRewards;

	public BytecoinsBadge bytecoins;

	private GameObject _appSpaceInstance;
	private SmartphoneOS.APP_SYNC_DATA _data;

	public MINERGAME_STATE _state = new MINERGAME_STATE();
	public static BytecoinMiningApp instance;

	private BallBlaster.GameManager _gameManager;

	public override void InitApp(SmartphoneOS osReference)
	{
		BytecoinMiningApp.instance = this;
		this.rootGameOverRewards.SetActive(false);
		base.InitApp(osReference);
	}

	public override IEnumerator OnOpen(string deeplink)
	{
		this.rootGameOverRewards.SetActive(false);

		if (this._appSpaceInstance == null)
		{
			this._appSpaceInstance = GameObject.Instantiate(prefabAppSpace, appSpace.transform);
			this._gameManager = GameObject.FindObjectOfType<BallBlaster.GameManager>();
		}
		else
		{
			this._appSpaceInstance.SetActive(true);
		}

		return base.OnOpen(deeplink);
	}

	public override bool BlockingDataSync()
	{
		if (this._gameManager != null)
		{
			// don't allow exit if started but not finished.
			return (this._gameManager.IsGameStarted && !this._gameManager.IsGameFinished);
		}
		return base.BlockingDataSync();
	}

	public override IEnumerator OnClose()
	{
		if (_appSpaceInstance)
		{
			Destroy(this._appSpaceInstance);
		}
		this._gameManager = null;
		this.rootGameOverRewards.SetActive(false);
		return base.OnClose();
	}

#region DATA_SYNC

	public override SmartphoneOS.APP_SYNC_DATA OnExportData() 
	{ 
		// The sync record is taken from the base class once and reused, so later exports only
		// refresh its jsonData.
		if (this._data == null)
		{
			this._data = base.OnExportData();
		}
		this._data.jsonData = this._state.ExportJson();
		return this._data;
	}

	public override void OnImportData(SmartphoneOS.APP_SYNC_DATA appdata)
	{
		if (this._data == null)
		{
			this._data = base.OnExportData();
		}
		// Import copies the incoming values into that same record; empty jsonData leaves the
		// current state and its defaults untouched.
		this._data.CopyFrom(appdata);

		if (!string.IsNullOrEmpty(this._data.jsonData))
		{
			this._state.ImportJson(this._data.jsonData);
		}
	}

#endregion

#region GAME LOGIC

	public void ShowGameOverOptions()
	{
		StartCoroutine(this._ShowGameOverOptions());
	}

	private IEnumerator _ShowGameOverOptions()
	{
		// After game over, the rewards panel appears half a second later, and only if a rewarded
		// video is available.
		yield return new WaitForSeconds(0.5f);
		if (CxApi.Ads.HasRewardedVideo())
		{
			this.rootGameOverRewards.SetActive(true);
		}
	}

	public void RestartGame()
	{
		StartCoroutine(this._RestartGame());
	}

	private IEnumerator _RestartGame()
	{
		this.rootGameOverRewards.SetActive(false);

		if (this._appSpaceInstance)
		{
			Destroy(this._appSpaceInstance);
		}
		this._gameManager = null;

		// Destroy takes effect at the end of the frame, so waiting keeps FindObjectOfType from
		// returning the old GameManager.
		yield return new WaitForEndOfFrame();

		this._appSpaceInstance = GameObject.Instantiate(prefabAppSpace, appSpace.transform);
		this._gameManager = GameObject.FindObjectOfType<BallBlaster.GameManager>();
	}

	public void OnClickRewardedAd()
	{
		WalletApp.instance.OnClickRewardedAd();
		this.RestartGame();
	}

	public void OnClickSkipRewardedAd()
	{
		this.RestartGame();
	}

	public void SetBestScore(int score)
	{
		this._state.bs = score;
		NotifyDataChange(this._data);
	}

	public void SetShootPower(int power)
	{
		this._state.p = power;
		NotifyDataChange(this._data);
	}

	public void SetShootSpeed(float speed)
	{
		this._state.s = speed;
		NotifyDataChange(this._data);
	}

	public MINERGAME_STATE GetState()
	{
		return this._state;
	}

#endregion
}
