/*
 * Builds the phone scene from code and holds the small helpers that every scene builder uses.
 * Build first makes the OS object with SmartphoneOS, then each app through App<T> under
 * os.rootApps. After the apps it adds one launcher icon per non-hidden app, then the app bar, the
 * notification and the boot, unlock and shutdown screens, and last a cloud object and the story
 * flow. The icons must be made after the apps, because that loop walks the children of rootApps.
 * Each app builder fills the app's fields with objects made under the UI child that App<T>
 * returns.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The phone scene "orion_smartphone" as code: the OS object "OS" with its bars and screens, the
/// apps under OS/Apps (each app object named by its appid: home, wallet, news, settings, mining,
/// slots, wordgame, blackjack, contacts; its screen under "UI"), OrionCloud with the push handler,
/// and the story flow. Buttons call what a designer would wire in the inspector.
/// Key paths: OS/Unlock/Slider, OS/Apps/home/UI/Icons/&lt;appid&gt;, OS/AppBar/Home|Back,
/// OS/Notification/Goto|Close.
/// </summary>
public static class SmartphoneScene
{
	/// <summary>
	/// This is the scene Program.Main starts when no argument is given, and the scene the main
	/// menu's Play button names.
	/// </summary>
	public const string Name = "orion_smartphone";

	public static void Register()
	{
		Host.RegisterScene(Name, Build);
	}

	public static void Build()
	{
		Transform t = Ui(null, "OS");
		t.gameObject.AddComponent<AudioSource>();
		SmartphoneOS os = t.gameObject.AddComponent<SmartphoneOS>();
		// The sound clips here are objects with only a name set.
		os.launchSound = new AudioClip { name = "launch" };
		os.unlockSound = new AudioClip { name = "unlock" };
		// The starting wallpaper uses the sprite name wallpaper-0, the same as the first choice in
		// Settings. BuildSettings hands this Image to the settings app, so it must run after this
		// line.
		os.wallpaper = Img(t, "Wallpaper", Spr("wallpaper-0"));
		os.txtClock = Txt(Ui(t, "TopBar"), "Clock");
		os.rootApps = Ui(t, "Apps");

		Transform ui;
		LauncherApp home = App<LauncherApp>(os, "home", "Home", out ui);
		// The launcher is marked hidden so that the icon loop below skips it.
		home.hiddenApp = true;
		home.rootIcons = Ui(ui, "Icons");
		os.homeApp = home;
		BuildWallet(os);
		BuildNews(os);
		BuildSettings(os);
		BuildMining(os);
		BuildSlots(os);
		BuildWordgame(os);
		BlackJackSmartphoneApp blackjack = App<BlackJackSmartphoneApp>(os, "blackjack", "BlackJack", out ui);
		blackjack.splash = Txt(ui, "Splash", "BLACKJACK").gameObject;
		blackjack.wait = Txt(ui, "Wait", "Please wait...").gameObject;
		App<ContactsApp>(os, "contacts", "Contacts", out ui).txtContacts = Txt(ui, "List");

		// One icon per visible app, in the order the launcher fills them, named by the appid.
		foreach (Transform app in os.rootApps)
		{
			// Every direct child of rootApps was made by App<T>, so each one carries a
			// SmartphoneApp. The mining Prefabs object hangs under the mining app itself, not
			// directly under rootApps, so it gets no icon.
			if (app.GetComponent<SmartphoneApp>().hiddenApp) continue;
			Transform icon = Ui(home.rootIcons, app.name);
			AppIcon ai = icon.gameObject.AddComponent<AppIcon>();
			ai.imgIcon = Img(icon, "Icon");
			ai.txtAppTitle = Txt(icon, "Title");
			ai.badge = (RectTransform)Ui(icon, "Badge");
			ai.txtBadge = Txt(ai.badge, "Count");
			icon.gameObject.AddComponent<Button>().onClick.AddListener(ai.ClickIcon);
		}

		// The app bar, the notification and the unlock screen start inactive. The boot screen is
		// left active, and the shutdown screen is hidden further down.
		Transform bar = Ui(t, "AppBar", false);
		os.rootAppBar = bar;
		os.txtAppTitle = Txt(bar, "Title");
		os.buttonHome = Btn(bar, "Home", os.ReturnHome);
		os.buttonBack = Btn(bar, "Back", os.AppGoBack);

		Transform noti = Ui(t, "Notification", false);
		os.rootNotification = noti;
		os.imgNotiIcon = Img(noti, "Icon");
		os.txtNotiText = Txt(noti, "Text");
		os.buttonNotiGoto = Btn(noti, "Goto", os.GotoNotificationApp);
		os.buttonNotiClose = Btn(noti, "Close", os.CloseNotification);

		os.rootBootscreen = Txt(t, "Boot", "Starting up...").transform;
		os.rootUnlock = Ui(t, "Unlock", false);
		Txt(os.rootUnlock, "Hint", "Slide to unlock");
		os.unlockSlider = Ui(os.rootUnlock, "Slider").gameObject.AddComponent<Slider>();
		// The slider's value is ignored, so any change calls OnSlideUnlockEvent.
		os.unlockSlider.onValueChanged.AddListener(v => os.OnSlideUnlockEvent());
		os.rootShutdown = Txt(t, "Shutdown", "Shutting down...").transform;
		os.rootShutdown.gameObject.SetActive(false);

		Cloud();
		// The cloud object and the story flow are made last, after every app and screen exists.
		StoryFlow.Build();
	}

	/// <summary>
	/// The game's cloud object: the first one made lives on, later copies remove themselves.
	/// </summary>
	public static void Cloud()
	{
		// Each call makes a new OrionCloud object with a PushMessageHandler beside it. The phone
		// scene, the main menu and the account scene all call it.
		GameObject cloud = new GameObject("OrionCloud");
		cloud.AddComponent<OrionCloud>();
		cloud.AddComponent<PushMessageHandler>();
	}

	/// <summary>
	/// Creates the app object under rootApps, named by id, and sets its id, title and icon sprite;
	/// for example, id wallet gives the sprite icon-wallet. It also makes an inactive UI child,
	/// which the caller fills through the out parameter.
	/// </summary>
	static T App<T>(SmartphoneOS os, string id, string title, out Transform ui) where T : SmartphoneApp
	{
		T app = Ui(os.rootApps, id).gameObject.AddComponent<T>();
		app.appid = id;
		app.appTitle = title;
		app.icon = Spr("icon-" + id);
		ui = Ui(app.transform, "UI", false);
		app.rootUI = (RectTransform)ui;
		return app;
	}

	static void BuildWallet(SmartphoneOS os)
	{
		Transform ui;
		WalletApp w = App<WalletApp>(os, "wallet", "Wallet", out ui);
		w.txtBytecoins = Txt(ui, "Balance");
		Transform page = Ui(ui, "Wallet");
		w.rootWallet = page.gameObject;
		w.butContracts = Btn(page, "Contracts", w.OnClickContracts);
		w.txtContractCount = Txt(w.butContracts.transform, "Count");

		// The contracts page starts hidden. It has three slots, Contract1 to Contract3, each with
		// three background images and three texts under fixed names.
		Transform contracts = Ui(ui, "Contracts", false);
		w.rootContracts = contracts.gameObject;
		w.contracts = new Transform[3];
		for (int i = 0; i < 3; i++)
		{
			Transform c = w.contracts[i] = Ui(contracts, "Contract" + (i + 1));
			Img(c, "@@bg-active@@");
			Img(c, "@@bg-paid@@");
			Img(c, "@@bg-cancelled@@");
			Txt(c, "@@status@@");
			Txt(c, "@@description@@");
			Txt(c, "@@contract@@");
		}
		Btn(contracts, "Close", w.OnClickContractsClose);

		Transform shop = Ui(ui, "Shop", false);
		w.rootShop = shop.gameObject;
		Transform packs = Ui(shop, "Packs");
		w.rootShopPacks = packs.gameObject;
		w.rootProducts = Ui(packs, "Products");
		for (int i = 1; i <= 6; i++)
		{
			// Each product object is named coins_ followed by i and a 0: i = 1 gives coins_10, and
			// i = 6 gives coins_60.
			GameObject product = Ui(w.rootProducts, "coins_" + i + "0").gameObject;
			// product is declared inside the loop, so each lambda captures its own object and each
			// click passes that product.
			product.AddComponent<Button>().onClick.AddListener(() => w.OnClickPurchaseIAP(product));
			Txt(product.transform, "@@price");
		}
		w.buttonRewardedAd = Btn(packs, "RewardedAd", w.OnClickRewardedAd);
		w.buttonDonate = Btn(packs, "Donate", w.OnClickDonate);
		Transform vip = Ui(shop, "VIP");
		w.rootShopVIP = vip.gameObject;
		Txt(vip, "@@txt-info@@", "VIP: a gift of 10,000 Bytecoins while your balance is under 10,000.");
		Txt(vip, "@@txt-gift@@", "VIP gift: 10,000 Bytecoins.");
		Btn(shop, "Close", w.OnClickCloseShop);
		w.rootProcessingPayment = Txt(ui, "Processing", "Processing payment...").gameObject;
		w.rootProcessingPayment.SetActive(false);
	}

	static void BuildNews(SmartphoneOS os)
	{
		Transform ui;
		NewsApp news = App<NewsApp>(os, "news", "News", out ui);
		Transform item = Ui(Ui(ui, "List"), "Item");
		// One list item serves as the template. It has a featured part (stream image, title and
		// story), a divider and a listed part.
		NewsListItem li = news.listTemplate = item.gameObject.AddComponent<NewsListItem>();
		Transform featured = Ui(item, "Featured");
		li.rootFeatured = featured.gameObject;
		li.streamRenderer = Ui(featured, "Stream").gameObject.AddComponent<RawImage>();
		li.txtFeaturedTitle = Txt(featured, "Title");
		li.txtFeaturedStory = Txt(featured, "Story");
		li.rootDivider = Ui(item, "Divider").gameObject;
		Transform listed = Ui(item, "Listed");
		li.rootListed = listed.gameObject;
		li.txtListTitle = Txt(listed, "Title");
		li.txtListStory = Txt(listed, "Story");
	}

	static void BuildSettings(SmartphoneOS os)
	{
		Transform ui;
		SettingsApp s = App<SettingsApp>(os, "settings", "Settings", out ui);
		// The settings app keeps the same Image that the OS shows as its wallpaper.
		s.osWallpaper = os.wallpaper;
		Transform main = Ui(ui, "Main");
		s.root = main.gameObject;
		Btn(main, "Wallpapers", s.OnClickWallpapers);
		s.toggleSound = Ui(main, "Sound").gameObject.AddComponent<Toggle>();
		// Sound starts on. The toggle's value is ignored, and OnSoundChange is called on every
		// change.
		s.toggleSound.isOn = true;
		s.toggleSound.onValueChanged.AddListener(on => s.OnSoundChange());
		// The main page's power button passes false, while the one on the confirm panel below
		// passes true.
		Btn(main, "PowerOff", () => s.OnClickPowerOff(false));

		Transform wallpapers = Ui(ui, "Wallpapers", false);
		s.rootWallpapers = wallpapers.gameObject;
		for (int i = 0; i < 3; i++)
		{
			// i = 0..2 gives Wallpaper1 to Wallpaper3 with the sprites wallpaper-0 to wallpaper-2.
			// wp is declared inside the loop, so each click passes its own object.
			Image wp = Img(wallpapers, "Wallpaper" + (i + 1), Spr("wallpaper-" + i));
			wp.gameObject.AddComponent<Button>().onClick.AddListener(() => s.OnSelectWallpaper(wp.gameObject));
			Ui(wp.transform, "@@selected");
		}

		// The confirm panel is a text object that starts hidden.
		Transform exit = Txt(ui, "Exit", "Power off the phone?").transform;
		s.rootExit = exit.gameObject;
		exit.gameObject.SetActive(false);
		Btn(exit, "PowerOff", () => s.OnClickPowerOff(true));
		Btn(exit, "Cancel", s.OnClickPowerOffCancel);
	}

	static void BuildMining(SmartphoneOS os)
	{
		Transform ui;
		BytecoinMiningApp m = App<BytecoinMiningApp>(os, "mining", "Mining", out ui);
		m.appSpace = Ui(ui, "Space").gameObject;

		// The prefab waits under an inactive holder, so it never runs itself; its copies do.
		Transform prefab = Ui(Ui(m.transform, "Prefabs", false), "MiningGame");
		m.prefabAppSpace = prefab.gameObject;
		BallBlaster.GameManager game = prefab.gameObject.AddComponent<BallBlaster.GameManager>();
		// These buttons sit on the prefab and call that prefab's own GameManager.
		Btn(prefab, "Shoot", game.Shoot);
		Btn(prefab, "Power", game.UpgradePower);
		Btn(prefab, "Speed", game.UpgradeSpeed);
		Btn(prefab, "End", game.EndRound);

		Transform rewards = Ui(ui, "GameOver");
		m.rootGameOverRewards = rewards.gameObject;
		Btn(rewards, "RewardedAd", m.OnClickRewardedAd);
		Btn(rewards, "Skip", m.OnClickSkipRewardedAd);
		m.bytecoins = Badge(ui);
	}

	/// <summary>
	/// A Bytecoins badge: amount, shop button (its first child the hand animation), message.
	/// </summary>
	public static BytecoinsBadge Badge(Transform parent)
	{
		// The blackjack table uses this badge too. The Hand object's Animation is added in a
		// disabled state.
		Transform t = Ui(parent, "Bytecoins");
		BytecoinsBadge b = t.gameObject.AddComponent<BytecoinsBadge>();
		b.txtAmount = Txt(t, "Amount");
		b.butShop = Btn(t, "Shop", b.OnClickTopUp);
		Ui(b.butShop.transform, "Hand").gameObject.AddComponent<Animation>().enabled = false;
		b.rootMessage = Ui(t, "Message").gameObject;
		Txt(b.rootMessage.transform, "Text");
		return b;
	}

	static void BuildSlots(SmartphoneOS os)
	{
		Transform ui;
		SlotsApp s = App<SlotsApp>(os, "slots", "Slots", out ui);
		Transform space = Ui(ui, "Space");
		s.appSpace = space.gameObject;
		// The Slot object with its SlotController is made while the arguments are evaluated, so it
		// sits before the Spin button under Space.
		Btn(space, "Spin", Ui(space, "Slot").gameObject.AddComponent<Mirelix.SlotController>().Spin);
		s.splash = Txt(ui, "Splash", "SLOTS").gameObject;
		s.wait = Txt(ui, "Wait", "Please wait...").gameObject;
	}

	static void BuildWordgame(SmartphoneOS os)
	{
		Transform ui;
		WordgameApp w = App<WordgameApp>(os, "wordgame", "Word Game", out ui);
		Transform space = Ui(ui, "Space");
		w.appSpace = space.gameObject;
		space.gameObject.AddComponent<ZaldaTix.SaveManager>();
		Transform screens = Ui(space, "Screens");
		// The screen manager gets home as its home screen id, the name of the child object made
		// next. That screen's Play button asks the manager for game, a text object named game.
		ZaldaTix.ScreenManager sm = screens.gameObject.AddComponent<ZaldaTix.ScreenManager>();
		sm.homeScreenId = "home";
		Btn(Ui(screens, "home"), "Play", () => sm.Show("game"));
		Txt(screens, "game", "Find the words");
		Ui(space, "Back").gameObject.AddComponent<ZaldaTix.ScreenBackButton>();
	}

	// ---- helpers: a UI object is a GameObject under a parent (null: a scene root) ----

	public static Transform Ui(Transform parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		// worldPositionStays false keeps the new object's local values, and a null parent leaves
		// it at the scene root.
		go.transform.SetParent(parent, false);
		// Callers pass false for screens that must start hidden, and the children of such an
		// object are then inactive in the hierarchy too.
		go.SetActive(active);
		return go.transform;
	}

	public static Text Txt(Transform parent, string name, string text = "")
	{
		Text t = Ui(parent, name).gameObject.AddComponent<Text>();
		t.text = text;
		return t;
	}

	public static Image Img(Transform parent, string name, Sprite sprite = null)
	{
		Image i = Ui(parent, name).gameObject.AddComponent<Image>();
		i.sprite = sprite;
		return i;
	}

	public static Button Btn(Transform parent, string name, UnityAction onClick)
	{
		Button b = Ui(parent, name).gameObject.AddComponent<Button>();
		// A null action leaves the button without a listener.
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	public static Sprite Spr(string name)
	{
		// This returns a sprite with only a name and no texture.
		return new Sprite { name = name };
	}
}
