/*
 * Registers the non-phone scenes with the host and builds each one from code when it loads. The
 * main menu combines a menu with Play and Account buttons, an options panel run by EasyOptions, a
 * hidden privacy consent panel and a set of update-check messages that the checker's events
 * reveal. The account, version error and news stream scenes are smaller builds of the same kind.
 * All of them use the shared helpers from SmartphoneScene plus LBtn, a button with a background
 * image and a text label.
 */
using CX.Privacy.Behaviours;
using LORDAVIO.Ads.API;
using LORDAVIO.AppUpdates.Behaviours;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static SmartphoneScene;

/// <summary>
/// The scenes besides the phone, as code. Key paths: main_menu: Menu/Play, Menu/Options,
/// Menu/Account, Options/Back|MoreGames|Privacy|ContactUs, Privacy/Panel/Policy|Close,
/// Updates/Available/Update; user_account: Account/Unsecured/New|Existing|Forgot/..., Account/Secured/Back;
/// version_error: VersionError/Update|Back; BlackJackScene: see BuildBlackJack().
/// </summary>
public static partial class OtherScenes
{
	public const string MainMenu = "main_menu";
	public const string UserAccount = "user_account";
	public const string VersionError = "version_error";

	/// <summary>
	/// Program.Setup calls this after SmartphoneScene.Register. Each call pairs a scene name with
	/// the method that builds that scene.
	/// </summary>
	public static void Register()
	{
		Host.RegisterScene(MainMenu, BuildMainMenu);
		Host.RegisterScene(UserAccount, BuildUserAccount);
		Host.RegisterScene(VersionError, BuildVersionError);
		// This scene is registered under StoryFlow.NewsScene, the name that the story's news items
		// give as featuredScene.
		Host.RegisterScene(StoryFlow.NewsScene, BuildNewsStream);
		Host.RegisterScene(BlackJackScene, BuildBlackJack);
	}

	static void BuildMainMenu()
	{
		Transform menu = Ui(null, "Menu");
		Txt(menu, "Title", "Main Menu");
		Button play = LBtn(menu, "Play", "LEVEL 1", () => cxAds.ShowSceneAd(SmartphoneScene.Name));
		// The label here is the Text child that LBtn made, and PatchLevelNr is added to that label
		// object.
		play.GetComponentInChildren<Text>().gameObject.AddComponent<PatchLevelNr>();
		LBtn(menu, "Account", "Account", () => SceneManager.LoadScene(UserAccount));

		EasyOptions options = new GameObject("EasyOptions").AddComponent<EasyOptions>();
		options.rootMainUI = menu.gameObject;
		options.background = Spr("options-background");
		// This font object has only its name set.
		options.font = new Font { name = "menu" };
		options.fontSize = 40;
		options.buttonOptions = LBtn(menu, "Options", "Options", options.ClickOptions);
		// The options panel is a separate root image, not a child of the menu.
		options.rootOptions = Img(null, "Options");
		Transform panel = options.rootOptions.transform;
		options.buttonGetMoreGames = LBtn(panel, "MoreGames", "More Games", options.ClickGMG);
		options.buttonPrivacy = LBtn(panel, "Privacy", "Privacy", options.ClickPrivacy);
		options.buttonContactUs = LBtn(panel, "ContactUs", "Contact Us", options.ClickContactUs);
		options.buttonBack = LBtn(panel, "Back", "Back", options.ClickCloseOptions);

		PrivacyConsentManager privacy = Ui(null, "Privacy").gameObject.AddComponent<PrivacyConsentManager>();
		privacy.consentPanel = Txt(privacy.transform, "Panel", "We respect your privacy.").gameObject;
		LBtn(privacy.consentPanel.transform, "Policy", "Privacy Policy", privacy.OpenPrivacyPolicy);
		LBtn(privacy.consentPanel.transform, "Close", "OK", () => privacy.ShowUI(false));
		// The consent panel starts hidden.
		privacy.consentPanel.SetActive(false);

		// The checker's events show its state.
		AppUpdateChecker updates = Ui(null, "Updates").gameObject.AddComponent<AppUpdateChecker>();
		// The assignment inside the call stores a new UnityEvent in updates.OnCheck and also
		// passes it to Shown, so the checker's field and the listener share one event. The calls
		// below set up the other events the same way.
		GameObject checking = Shown(updates.transform, "Checking", "Checking for updates...", updates.OnCheck = new UnityEvent());
		updates.OnCompleted = new UnityEvent();
		// The Checking message is hidden again when the check completes, and also, through the
		// listener further down, when it fails.
		updates.OnCompleted.AddListener(() => checking.SetActive(false));
		Shown(updates.transform, "UpToDate", "Up to date", updates.OnUpToDate = new UnityEvent());
		GameObject available = Shown(updates.transform, "Available", "An update is available", updates.OnUpdateAvailable = new UnityEvent());
		// The Available and Required messages each get their own Update button, and both buttons
		// open the store page.
		LBtn(available.transform, "Update", "Update", updates.OpenStorePage);
		GameObject required = Shown(updates.transform, "Required", "This version must be updated", updates.OnUpdateRequired = new UnityEvent());
		LBtn(required.transform, "Update", "Update", updates.OpenStorePage);
		Shown(updates.transform, "Failed", "Update check failed", updates.OnFailed = new UnityEvent());
		updates.OnFailed.AddListener(() => checking.SetActive(false));

		Cloud();
	}

	/// <summary>
	/// A text, hidden until the event fires.
	/// </summary>
	static GameObject Shown(Transform parent, string name, string text, UnityEvent shownBy)
	{
		// Each message starts hidden. The listener only ever activates it, so once shown it stays
		// on unless some other listener hides it.
		GameObject go = Txt(parent, name, text).gameObject;
		go.SetActive(false);
		shownBy.AddListener(() => go.SetActive(true));
		return go;
	}

	static void BuildUserAccount()
	{
		// The account manager gets two roots. The Secured root holds the signed-in email and a
		// Back button. The Unsecured root holds three sections: New, Existing and Forgot.
		Transform root = Ui(null, "Account");
		UserAccountSceneManager m = root.gameObject.AddComponent<UserAccountSceneManager>();
		Transform secured = Ui(root, "Secured");
		m.rootSecured = secured.gameObject;
		m.txtEmailSecured = Txt(secured, "Email");
		m.txtEmailVerified = Txt(secured, "Verified", "Your progress is secured with this account.");
		LBtn(secured, "Back", "Back", m.ClickBack);

		Transform unsecured = Ui(root, "Unsecured");
		m.rootUnsecured = unsecured.gameObject;
		Transform t = Ui(unsecured, "New");
		m.sectionNew = t.gameObject;
		m.inEmailNew = Field(t, "Email");
		m.inPassword1 = Field(t, "Password1");
		m.inPassword2 = Field(t, "Password2");
		LBtn(t, "Register", "Register", m.ClickRegister);
		LBtn(t, "SignIn", "I have an account", m.ClickSwitchToExisting);

		t = Ui(unsecured, "Existing");
		m.sectionExisting = t.gameObject;
		m.inEmailSignIn = Field(t, "Email");
		m.inPasswordSignIn = Field(t, "Password");
		LBtn(t, "SignIn", "Sign In", m.ClickSignIn);
		LBtn(t, "Forgot", "Forgot password?", m.ClickForgotPassword);
		LBtn(t, "Register", "New account", m.ClickSwitchToRegister);

		t = Ui(unsecured, "Forgot");
		m.sectionForgot = t.gameObject;
		m.inEmailForgot = Field(t, "Email");
		LBtn(t, "Reset", "Reset Password", m.ClickResetPassword);
		LBtn(t, "Cancel", "Cancel", m.ClickCancelResetPassword);
		// This Back button sits directly on the Unsecured root, outside the three sections.
		LBtn(unsecured, "Back", "Back", m.ClickBack);

		// The loading message starts hidden, and the toast text starts empty.
		m.rootLoading = Txt(root, "Loading", "Please wait...").gameObject;
		m.rootLoading.SetActive(false);
		m.txtToast = Txt(root, "Toast");
		Cloud();
	}

	static InputField Field(Transform parent, string name)
	{
		return Ui(parent, name).gameObject.AddComponent<InputField>();
	}

	static void BuildVersionError()
	{
		// The root of this scene is itself the message text, and the manager and both buttons hang
		// on it.
		Transform root = Txt(null, "VersionError", "This version is no longer supported. Please update.").transform;
		VersionErrorManager m = root.gameObject.AddComponent<VersionErrorManager>();
		m.buttonUpdate = LBtn(root, "Update", "Update", m.OnClickUpdate).gameObject;
		m.buttonCancel = LBtn(root, "Back", "Back", m.OnClickBack).gameObject;
	}

	/// <summary>
	/// The stream the news app shows for a featured story: a camera rendering into the news texture.
	/// </summary>
	static void BuildNewsStream()
	{
		Transform cam = Ui(null, "NewsCamera");
		cam.gameObject.AddComponent<Camera>();
		// The NewsCamera gets a new RenderTexture that has only its name set.
		cam.gameObject.AddComponent<NewsCamera>().newsRenderer = new RenderTexture { name = "news-stream" };
		Txt(cam, "Studio", "LIVE: Bytecoin market report");
	}

	/// <summary>
	/// A button with an image and a label child "Text".
	/// </summary>
	static Button LBtn(Transform parent, string name, string label, UnityAction onClick)
	{
		// Btn wires up the click. The Image added here becomes the button's image. The label child
		// named Text is the one that other code finds with GetComponentInChildren<Text>.
		Button b = Btn(parent, name, onClick);
		b.image = b.gameObject.AddComponent<Image>();
		Txt(b.transform, "Text", label);
		return b;
	}
}
