/*
 * Runs an options overlay with more-games, privacy and contact buttons, backed by the scene's
 * PrivacyConsentManager. Awake passes the privacy URL to the manager. It shows more-games only
 * when the ad service offers it, and privacy only when the user qualifies for consent. It then
 * styles the labels and hides the overlay. Update hides rootMainUI while the overlay or the
 * privacy UI is showing. Escape closes the overlay unless the privacy UI is up.
 */
using LordaRel;
using CX.Privacy.Behaviours;
using UnityEngine;
using UnityEngine.UI;

public class EasyOptions : MonoBehaviour
{
	public GameObject rootMainUI;
	public Sprite background;
	public Font font;
	public int fontSize;
	public Button buttonOptions;
	public Button buttonBack;
	public Image rootOptions;
	public Button buttonGetMoreGames;

	public Button buttonPrivacy;
	public Button buttonContactUs;

	public string privacyURL = "https://www.studio.example/privacy-policy/";
	public string mailTo = "mailto:support@studio.example?subject=Support";
	private PrivacyConsentManager privacyManager;

	void Awake()
	{		
		privacyManager = FindObjectOfType<PrivacyConsentManager>();
		if (!privacyManager)
		{
			Debug.LogError("PrivacyConsentManager must be in the scene for EasyOptions to work");
			// Leaving early skips the button setup and styling, and Update then does nothing.
			return;
		}
		privacyManager.privacyURL = privacyURL;

		buttonGetMoreGames.gameObject.SetActive(CxApi.Ads.HasGetMoreGames());
		buttonPrivacy.gameObject.SetActive(privacyManager.IsUserQualifiedForConsent());

		ApplyTextStyle(buttonGetMoreGames.GetComponentInChildren<Text>());
		ApplyTextStyle(buttonPrivacy.GetComponentInChildren<Text>());
		ApplyTextStyle(buttonContactUs.GetComponentInChildren<Text>());

		rootOptions.sprite = background;
		rootOptions.gameObject.SetActive(false);
	}

	void Update()
	{
		// Awake set nothing up without the consent manager.
		if (!privacyManager) return;
		if (rootMainUI)
		{
			bool showMainUI = !(rootOptions.gameObject.activeSelf == true || privacyManager.IsShowingUI());
			rootMainUI.SetActive(showMainUI);
		}

		if (rootOptions.gameObject.activeSelf && !privacyManager.IsShowingUI() && Input.GetKeyDown(KeyCode.Escape))
		{
			ClickCloseOptions();
		}
	}

	private void ApplyTextStyle(Text t)
	{
		if (t)
		{
			t.fontSize = fontSize;
			// Capping best-fit size at fontSize keeps auto-sized labels from growing past it.
			t.resizeTextMaxSize = fontSize;
			t.font = font;
		}
	}

	public void ClickOptions()
	{
		rootOptions.gameObject.SetActive(true);
	}

	public void ClickCloseOptions()
	{
		rootOptions.gameObject.SetActive(false);
	}

	public void ClickPrivacy()
	{
		privacyManager.ShowUI(true);
	}

	public void ClickGMG()
	{
		LordaRel.CxApi.Ads.ShowGetMoreGames();
	}

	public void ClickContactUs()
	{
		Application.OpenURL(mailTo);
	}
}
