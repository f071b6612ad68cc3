/*
 * Drives the phone's apps by object paths: Unlock, Open, Tap and the Host waits play the user and
 * the passing of time, while Shown, Text and CachedSave read back the state. Several tests reopen
 * an app or call Reboot to check what persists, such as the news list, the wallpaper, the sound
 * setting and the mining save. Waits are in seconds of host time, so delays such as the game-over
 * panel or a fade can be checked before and after they end.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The news, settings, mining, slots, word game and BlackJack apps of the phone.
	/// </summary>
	public class AppsTests : PhoneTest
	{
		/// <summary>
		/// The first child of the list is the featured item and the others are listed items; copies
		/// are named Item(Clone), so that path finds a listed one.
		/// </summary>
		const string List = "OS/Apps/news/UI/List";

		/// <summary>
		/// Reads the title from Featured for index 0 and from Listed for any other index.
		/// </summary>
		static string Title(int item)
		{
			Transform t = Host.Find(List).transform.GetChild(item);
			return t.Find(item == 0 ? "Featured/Title" : "Listed/Title").GetComponent<Text>().text;
		}

		[Fact]
		public void NewsListsTheNewestFiveFeaturesTheFirstWithItsStreamAndIsKept()
		{
			Unlock();
			NewsApp news = App<NewsApp>("news");
			// Six stories, only the sixth with the news scene. Five fit the list, so Story 1 drops
			// out and Story 6 is featured.
			for (int i = 1; i <= 6; i++)
			{
				news.AddNews("Story " + i, "Text " + i, i == 6 ? StoryFlow.NewsScene : null);
			}
			// Once the first notification is closed, the next frame shows Breaking News, and the
			// badge counts all six stories though only five are listed.
			Host.Tap("OS/Notification/Close");
			Host.Frame();
			Assert.Equal("Breaking News", Text("OS/Notification/Text"));
			Assert.Equal("6", Text("OS/Apps/home/UI/Icons/news/Badge/Count"));

			Open("news");
			Assert.False(Shown("OS/Apps/home/UI/Icons/news/Badge"));
			Assert.Equal(5, Host.Find(List).transform.childCount);
			for (int i = 0; i < 5; i++)
			{
				// Titles are upper-cased and newest first: index 0 is STORY 6 and index 4 is STORY
				// 2.
				Assert.Equal("STORY " + (6 - i), Title(i));
			}
			// Item(Clone) resolves to the second item, story 5. A listed item hides Featured, and
			// only the featured item shows its stream, which brings up the NewsCamera studio.
			Assert.Equal("Text 5", Text(List + "/Item(Clone)/Listed/Story"));
			Assert.False(Shown(List + "/Item(Clone)/Featured"));
			Assert.True(Shown(List + "/Item/Featured/Stream"));
			Assert.True(Shown("NewsCamera/Studio"));

			// Going home hides the camera, and reopening shows it again. After Reboot the same
			// five stories return in the same order.
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Assert.False(Shown("NewsCamera"));
			Open("news");
			Assert.True(Shown("NewsCamera"));
			Reboot();
			Open("news");
			Assert.Equal("STORY 6", Title(0));
			Assert.Equal("STORY 2", Title(4));
		}

		[Fact]
		public void NewsReleasedWhileReadingShowsAtOnceAndAStorylessOneEndsTheStream()
		{
			Unlock();
			Host.Tap("OS/Notification/Close");
			Open("news");
			NewsApp news = App<NewsApp>("news");
			// A story with the news scene, released while the app is open, shows the camera within
			// a second. The storyless one then goes to the top, raises no notification or badge,
			// and removes both the camera and the stream.
			news.AddNews("Live", "On air", StoryFlow.NewsScene);
			Host.Wait(1);
			Assert.True(Shown("NewsCamera"));
			news.AddNews("Late edition", "More", null);
			Host.Wait(1);
			Assert.Equal("LATE EDITION", Title(0));
			Assert.Equal("LIVE", Title(1));
			Assert.False(Shown("OS/Notification"));
			Assert.Equal(0, news.BadgeCountState());
			Assert.Null(Host.Find("NewsCamera"));
			Assert.False(Shown(List + "/Item/Featured/Stream"));
		}

		[Fact]
		public void SettingsKeepTheWallpaperInTheSaveAndTheSoundInPrefs()
		{
			Unlock();
			Open("settings");
			const string ui = "OS/Apps/settings/UI/";
			Host.Tap(ui + "Main/Wallpapers");
			Assert.True(Shown(ui + "Wallpapers"));
			// The third wallpaper button sets the sprite named wallpaper-2, and only the chosen
			// button shows its @@selected child.
			Host.Tap(ui + "Wallpapers/Wallpaper3");
			Assert.Equal("wallpaper-2", Host.Find("OS/Wallpaper").GetComponent<Image>().sprite.name);
			Assert.True(Shown(ui + "Wallpapers/Wallpaper3/@@selected"));
			Assert.False(Shown(ui + "Wallpapers/Wallpaper1/@@selected"));
			Host.Tap("OS/AppBar/Back");
			Assert.True(Shown(ui + "Main"));
			// Tapping Sound mutes, setting AudioListener.volume to 0; PowerOff opens the Exit
			// panel, and Cancel returns to Main.
			Host.Tap(ui + "Main/Sound");
			Assert.Equal(0, AudioListener.volume);
			Host.Tap(ui + "Main/PowerOff");
			Host.Tap(ui + "Exit/Cancel");
			Assert.True(Shown(ui + "Main"));
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);

			// After Reboot the wallpaper comes back from the save and the mute from prefs, and the
			// Sound toggle reads off.
			Reboot();
			Assert.Equal("wallpaper-2", Host.Find("OS/Wallpaper").GetComponent<Image>().sprite.name);
			Assert.Equal(0, AudioListener.volume);
			Open("settings");
			Assert.False(Host.Find(ui + "Main/Sound").GetComponent<Toggle>().isOn);
			Host.Tap(ui + "Main/Wallpapers");
			Assert.True(Shown(ui + "Wallpapers/Wallpaper3/@@selected"));
		}

		[Fact]
		public void MiningPlaysARoundOffersTheVideoAtGameOverAndRestarts()
		{
			Unlock();
			Open("mining");
			const string game = "OS/Apps/mining/UI/Space/MiningGame(Clone)";
			GameObject first = Host.Find(game);
			Assert.NotNull(first);
			Host.Tap(game + "/Shoot");
			// The game-over panel is not shown at once, only after 0.6 seconds.
			Host.Tap(game + "/End");
			Assert.False(Shown("OS/Apps/mining/UI/GameOver"));
			Host.Wait(0.6f);
			Assert.True(Shown("OS/Apps/mining/UI/GameOver"));

			// Taking the video replaces the game within two frames: the first instance is
			// destroyed, so it tests false as a Unity object, and a started copy takes its place.
			// The reward of 100 reaches the wallet after the 1.5-second ad.
			Host.Tap("OS/Apps/mining/UI/GameOver/RewardedAd");
			Host.Frames(2);
			Assert.False(first);
			Assert.False(Shown("OS/Apps/mining/UI/GameOver"));
			Assert.True(Host.Find(game).GetComponent<BallBlaster.GameManager>().IsGameStarted);
			Host.Wait(1.5f);
			Assert.Equal(100, WalletApp.instance.GetBalance());
			// the video is used up: the next game over offers nothing
			Host.Tap(game + "/End");
			Host.Wait(0.6f);
			Assert.False(Shown("OS/Apps/mining/UI/GameOver"));
			Host.Tap("OS/Apps/mining/UI/GameOver/Skip");

			// Going home destroys the game instance.
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Assert.Null(Host.Find(game));
		}

		[Fact]
		public void MiningHoldsTheSaveMidRoundAndKeepsTheBestScoreAndUpgrades()
		{
			Unlock();
			Open("mining");
			const string game = "OS/Apps/mining/UI/Space/MiningGame(Clone)";
			// The gift of 4321 is left out of the cached save while the round runs, even after 31
			// seconds. It appears, with bs 4, only after End and another 31 seconds. The escaped
			// quotes show the state is stored as a string inside the save.
			Host.Tap(game + "/Power");
			Host.Tap(game + "/Speed");
			Host.Tap(game + "/Shoot");
			Host.Tap(game + "/Shoot");
			WalletApp.instance.ReceiveByteCoins(4321, "GIFT", "");
			Host.Wait(31);
			Assert.DoesNotContain("\\\"bc\\\":4321", CachedSave());
			Host.Tap(game + "/End");
			Host.Wait(31);
			Assert.Contains("\\\"bc\\\":4321", CachedSave());
			Assert.Contains("\\\"bs\\\":4", CachedSave());

			Reboot();
			BytecoinMiningApp.MINERGAME_STATE state = App<BytecoinMiningApp>("mining").GetState();
			// After Reboot, bs 4, p 2 and s 0.2 come back from the save.
			Assert.Equal((4, 2, 0.2f), (state.bs, state.p, state.s));
		}

		[Fact]
		public void SlotsWaitForTheSpinBeforeClosing()
		{
			Unlock();
			Open("slots");
			// Going home during a spin shows Wait and keeps Space up. Within the next 1.5 seconds
			// the spin ends, the phone is home, and the slots UI and its Space are inactive.
			Host.Tap("OS/Apps/slots/UI/Space/Spin");
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Assert.True(Shown("OS/Apps/slots/UI/Wait"));
			Assert.True(Shown("OS/Apps/slots/UI/Space"));
			Host.Wait(1.5f);
			Assert.True(SmartphoneOS.instance.IsHome());
			Assert.False(Shown("OS/Apps/slots/UI"));
			Assert.False(Host.Find("OS/Apps/slots/UI/Space").activeSelf);
		}

		[Fact]
		public void WordGameBackButtonFadesWithTheScreensAndClosingSaves()
		{
			Unlock();
			Open("wordgame");
			const string space = "OS/Apps/wordgame/UI/Space/";
			// The back button's CanvasGroup starts at alpha 0. Moving to the game screen fades it
			// to 1 within 0.6 seconds, and going back fades it to 0 and leaves the button not
			// interactable.
			CanvasGroup back = Host.Find(space + "Back").GetComponent<CanvasGroup>();
			Assert.Equal(0, back.alpha);
			Host.Tap(space + "Screens/home/Play");
			Assert.True(Shown(space + "Screens/game"));
			Host.Wait(0.6f);
			Assert.Equal(1, back.alpha);
			Host.Tap(space + "Back");
			Assert.True(Shown(space + "Screens/home"));
			Host.Wait(0.6f);
			Assert.Equal(0, back.alpha);
			Assert.False(back.GetComponent<Button>().interactable);

			// Closing the app writes SaveManager's default file wordgame_save.json under dataPath
			// and deactivates Space.
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Assert.True(File.Exists(Path.Combine(dataPath, "wordgame_save.json")));
			Assert.False(Host.Find(space).activeSelf);
		}

		[Fact]
		public void BlackJackLoadsItsSceneOnceHidesItOnCloseAndShowsBusyDots()
		{
			Unlock();
			WalletApp.instance.ReceiveByteCoins(100, "GIFT", "");
			Open("blackjack");
			// By the time Open returns, the BlackJack scene is loaded and the Splash is hidden.
			Assert.True(SceneManager.GetSceneByName(OtherScenes.BlackJackScene).isLoaded);
			Assert.False(Shown("OS/Apps/blackjack/UI/Splash"));
			// Shoe fixes the next cards, so the deal is the same on every run.
			Shoe(CardData.Rank.Ten, CardData.Rank.Ten, CardData.Rank.Six, CardData.Rank.Seven);
			Host.Tap("@BlackJack/Chips/Chip5");
			Host.Tap("@BlackJack/UI/Deal");

			// Closing mid-round hides the table by moving it to x = 1000, and the badge shows busy
			// dots while the round is open.
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Assert.False(Shown("@BlackJack"));
			Assert.Equal(1000, Host.Find("Table").transform.position.x);
			Assert.True(Shown("OS/Apps/home/UI/Icons/blackjack/Badge"));
			string dots = Text("OS/Apps/home/UI/Icons/blackjack/Badge/Count");
			// After 0.34 seconds the dots text has changed; the first reading held zero to three
			// dots.
			Host.Wait(0.34f);
			Assert.NotEqual(dots, Text("OS/Apps/home/UI/Icons/blackjack/Badge/Count"));
			Assert.Matches("^\\.{0,3}$", dots);

			// Reopening puts the table back at x = 0 without a second load, as only one
			// BlackJackBridge exists.
			Open("blackjack");
			Assert.True(Shown("@BlackJack"));
			Assert.Equal(0, Host.Find("Table").transform.position.x);
			Assert.Single(Object.FindObjectsOfType<BlackJackBridge>());
		}

		[Fact]
		public void BlackJackClosesOnlyOnceTheRoundHasEnded()
		{
			Unlock();
			WalletApp.instance.ReceiveByteCoins(100, "GIFT", "");
			Open("blackjack");
			// the dealer plays and the table is swept before the app closes
			Shoe(CardData.Rank.Ten, CardData.Rank.Ten, CardData.Rank.Six, CardData.Rank.Seven);
			Host.Tap("@BlackJack/Chips/Chip5");
			Host.Tap("@BlackJack/UI/Deal");
			// After Stand, going home waits: Wait shows and the phone is still switching apps
			// until the round ends. It then reaches home with no badge left.
			Host.Tap("@BlackJack/UI/Stand");
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Assert.True(Shown("OS/Apps/blackjack/UI/Wait"));
			Assert.True(SmartphoneOS.instance.IsSwitchingApp());
			Until(() => SmartphoneOS.instance.IsHome());
			Assert.False(Shown("OS/Apps/home/UI/Icons/blackjack/Badge"));
		}
	}
}
