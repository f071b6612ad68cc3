/*
 * Builds the blackjack table scene from code and links its components to one another.
 * BlackjackGame gets the Dealer and the Player. The Player gets two hands, a chip manager, a
 * Bytecoins badge and the shared UIStates, and every table button calls a game or player method.
 * The chip buttons and the Clear button each carry a second listener that redraws the chip stacks.
 * Small helpers below make a hand, a chip stack, a chip button and an empty marker at a given
 * position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SmartphoneScene;

public static partial class OtherScenes
{
	public const string BlackJackScene = "BlackJackScene";

	/// <summary>
	/// The table under the "@BlackJack" root (the phone's app finds the bridge there) and the camera
	/// "Camera". Key paths: @BlackJack/Chips/Chip5|Chip25|Chip100, @BlackJack/UI/Deal (reads Hit while
	/// a hand plays), @BlackJack/UI/Clear|Stand|DoubleDown|Split,
	/// @BlackJack/UI/Insurance/YesButton|NoButton, the dealer's hand @BlackJack/Dealer. BlackjackGame
	/// runs the round.
	/// </summary>
	static void BuildBlackJack()
	{
		Transform root = Ui(null, "@BlackJack");
		Translations tr = Ui(root, "Translations").gameObject.AddComponent<Translations>();
		BlackjackGame game = Ui(root, "Game").gameObject.AddComponent<BlackjackGame>();
		Transform t = Ui(root, "Dealer");
		t.position = new Vector3(0f, 1f, 0f);
		Dealer dealer = game.dealer = t.gameObject.AddComponent<Dealer>();
		dealer.scoreText = Txt(t, "Score");

		t = Ui(root, "Player");
		t.gameObject.AddComponent<AudioSource>();
		Player player = game.player = t.gameObject.AddComponent<Player>();
		// The bridge reads player.standardHand and player.endingGame, so it holds the same Player
		// that the game plays with.
		root.gameObject.AddComponent<BlackJackBridge>().player = player;
		player.standardHand = PlayerHand(t, "Hand", tr, new Vector3(0f, -1f, 0f));
		// The split hand sits 1.5 to the right of the standard hand, at the same x as the split
		// chip stack made below.
		player.splitHand = PlayerHand(t, "SplitHand", tr, new Vector3(1.5f, -1f, 0f));
		player.splitHand.isSplitHand = true;
		player.bytecoins = Badge(root);

		Transform chips = Ui(root, "Chips");
		// This line must come before the chip buttons are made. Chip reads
		// player.chipManager.UpdateStacks while it builds each button, and a null manager there
		// would throw.
		ChipManager cm = player.chipManager = chips.gameObject.AddComponent<ChipManager>();
		cm.player = player;
		// Index 0 is the standard stack at x 0 and index 1 is the split stack at x 1.5, both on
		// the row y -0.5.
		cm.stacks = new[] { Stack(chips, "Stack", false, 0f), Stack(chips, "SplitStack", true, 1.5f) };
		ChipToggle toggle = chips.gameObject.AddComponent<ChipToggle>();
		toggle.chips = new[] { Chip(chips, player, 5), Chip(chips, player, 25), Chip(chips, player, 100) };

		Transform reset = Ui(root, "TableReset");
		reset.gameObject.AddComponent<AudioSource>();
		TableResetManager trm = reset.gameObject.AddComponent<TableResetManager>();
		trm.chipManager = cm;
		trm.DELAY = 1f;
		// These are empty marker objects: the tray above at y 2, the player's chips below at y -2
		// and the discard pile at (2, 1).
		trm.chipTray = Spot(reset, "Tray", 0f, 2f);
		trm.playerChips = Spot(reset, "PlayerChips", 0f, -2f);
		trm.discardPile = Spot(reset, "Discard", 2f, 1f);

		Transform ui = Ui(root, "UI");
		// The chained assignment hands one UIStates to both the game and the player, so both drive
		// the same set of buttons.
		UIStates s = game.uiStates = player.uiStates = ui.gameObject.AddComponent<UIStates>();
		s.player = player;
		s.translations = tr;
		s.chipToggle = toggle;
		s.dealer = dealer;
		s.game = game;
		s.rootPlaceBetTip = Txt(ui, "PlaceBetTip", "Place your bet").gameObject;
		s.dealButton = LBtn(ui, "Deal", "", game.OnDeal);
		s.clearButton = LBtn(ui, "Clear", "", player.ClearBet).gameObject;
		// A second listener on the Clear button redraws the chip stacks on the same click that
		// clears the bet.
		s.clearButton.GetComponent<Button>().onClick.AddListener(cm.UpdateStacks);
		s.standButton = LBtn(ui, "Stand", "", game.OnStand);
		s.doubleDownButton = LBtn(ui, "DoubleDown", "", game.OnDoubleDown);
		s.splitButton = LBtn(ui, "Split", "", game.OnSplit);
		s.gameOverPanel = Img(ui, "GameOverPanel").gameObject;
		s.gameOverText = Txt(ui, "GameOverText").gameObject;
		s.creditsText = Txt(ui, "Credits").gameObject;
		// The insurance panel is a text object. Its Yes and No buttons are its children, so they
		// show and hide with it.
		s.insurancePanel = Txt(ui, "Insurance").gameObject;
		LBtn(s.insurancePanel.transform, "YesButton", "", () => game.OnInsurance(true));
		LBtn(s.insurancePanel.transform, "NoButton", "", () => game.OnInsurance(false));
		Txt(ui, "TotalBet").gameObject.AddComponent<TotalBetText>().player = player;
		Txt(ui, "SplitBet").gameObject.AddComponent<SplitBetText>().player = player;

		// The camera backs off until the table's edge shows, and zooms out while bets are placed.
		Transform edge = Ui(Ui(null, "Table"), "Edge");
		edge.position = new Vector3(2f, 1f, 0f);
		Transform cam = Ui(null, "Camera");
		cam.gameObject.AddComponent<Camera>();
		cam.position = new Vector3(0f, 0f, -1f);
		ZoomOutUntilObjectInSight zoom = cam.gameObject.AddComponent<ZoomOutUntilObjectInSight>();
		zoom.targetObject = edge.gameObject.AddComponent<SpriteRenderer>();
		zoom.direction = new Vector3(0f, 0f, -0.5f);
		// LBtn gives the Deal button a child label named Text, and that label is the Text this
		// lookup finds.
		zoom.txtTrigger = s.dealButton.GetComponentInChildren<Text>();
		// The Overlay camera is a child of the main camera, so it moves with it as the zoom backs
		// the main camera off.
		zoom.secondCam = Ui(cam, "Overlay");
		zoom.secondCam.gameObject.AddComponent<Camera>();
	}

	/// <summary>
	/// Makes a hand at the given world position with its score, split arrow and outcome display.
	/// The outcome panel and the outcome text start hidden.
	/// </summary>
	static PlayerHand PlayerHand(Transform parent, string name, Translations tr, Vector3 position)
	{
		Transform t = Ui(parent, name);
		t.position = position;
		PlayerHand h = t.gameObject.AddComponent<PlayerHand>();
		h.translations = tr;
		h.scoreText = Txt(t, "Score");
		h.splitArrow = Ui(t, "Arrow").gameObject;
		h.outcomePanel = Img(t, "OutcomePanel").gameObject;
		h.outcomeText = Txt(t, "Outcome").gameObject;
		h.outcomePanel.SetActive(false);
		h.outcomeText.SetActive(false);
		return h;
	}

	/// <summary>
	/// Makes a chip stack at x on the row y -0.5. The flag marks the stack that holds the split
	/// bet.
	/// </summary>
	static ChipStack Stack(Transform parent, string name, bool split, float x)
	{
		Transform t = Ui(parent, name);
		t.position = new Vector3(x, -0.5f, 0f);
		ChipStack stack = t.gameObject.AddComponent<ChipStack>();
		stack.isSplitBetStack = split;
		return stack;
	}

	/// <summary>
	/// The lambda captures value, so each chip adds its own amount. The button is also named and
	/// labelled by that value; for example, value 25 gives the name Chip25 and the label 25.
	/// </summary>
	static Button Chip(Transform parent, Player player, int value)
	{
		Button b = LBtn(parent, "Chip" + value, "" + value, () => player.AddBet(value));
		b.onClick.AddListener(player.chipManager.UpdateStacks);
		return b;
	}

	static GameObject Spot(Transform parent, string name, float x, float y)
	{
		Transform t = Ui(parent, name);
		t.position = new Vector3(x, y, 0f);
		return t.gameObject;
	}
}
