/*
 * Drives the phone scene end to end with frames, waits, taps, slides and key presses, and checks
 * the UI paths shown, the text they hold, the log lines written and the saved data that result.
 * Most tests begin with the base class's Unlock, so the boot sync, the lock screen and a greeting
 * notification come before their own steps. Later assertions rely on state that earlier steps
 * leave behind: the current and previous app, the notification queue, the cached save and the
 * server save.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Assets.SimpleAndroidNotifications;
using LORDAVIO.Cloud.API;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The phone as the example starts it, driven by frames, taps and keys.
	/// </summary>
	public class PhoneTests : PhoneTest
	{
		[Fact]
		public void BootSyncsThenTheLockScreenSlidesOpenToHome()
		{
			// a child of the apps root that is no app is passed over
			Host.RegisterScene(SmartphoneScene.Name, () => { SmartphoneScene.Build(); new GameObject("Divider").transform.SetParent(Host.Find("OS/Apps").transform); });
			Host.Start(SmartphoneScene.Name);
			// Before the first second passes, the boot text is up and the lock screen is hidden.
			// The lock screen appears only after the first sync has logged its commit.
			Assert.Equal("Starting up...", Text("OS/Boot"));
			Assert.False(Shown("OS/Unlock"));
			Host.Wait(1);
			Assert.True(Logged("DATA: Sync completed (SyncCommit)"));
			Assert.True(Shown("OS/Unlock"));

			// A full slide unlocks within a few frames and removes both the boot and lock
			// overlays. The wallet icon shows that home was laid out despite the extra child.
			Host.Slide("OS/Unlock/Slider", 1);
			Host.Frames(5);
			Assert.False(Shown("OS/Unlock"));
			Assert.False(Shown("OS/Boot"));
			Assert.True(Logged("OS READY"));
			Assert.True(Shown("OS/Apps/home/UI/Icons/wallet"));
		}

		[Fact]
		public void SlideHeldBelowTheMarkUnlocksWhenItsCountdownEnds()
		{
			Host.Start(SmartphoneScene.Name);
			Host.Wait(1);
			// Half a slide does not unlock at once. The lock screen is still up 1.5 s later, and
			// by 2.5 s its countdown has ended and the system reports ready.
			Host.Slide("OS/Unlock/Slider", 0.5f);
			Host.Wait(1.5f);
			Assert.True(Shown("OS/Unlock"));
			Host.Wait(1);
			Assert.False(Shown("OS/Unlock"));
			Assert.True(SmartphoneOS.instance.IsSystemReady());
		}

		[Fact]
		public void HomeShowsAnIconPerVisibleAppAndATapOpensIt()
		{
			Unlock();
			// Home shows no icon for itself. Every other app listed below gets one, and the word
			// game's title and sprite are checked as a sample.
			Assert.Null(Host.Find("OS/Apps/home/UI/Icons/home"));
			foreach (string id in new[] { "wallet", "news", "settings", "mining", "slots", "wordgame", "blackjack", "contacts" })
			{
				Assert.True(Shown("OS/Apps/home/UI/Icons/" + id));
			}
			Assert.Equal("Word Game", Text("OS/Apps/home/UI/Icons/wordgame/Title"));
			Assert.Equal("icon-wordgame", Host.Find("OS/Apps/home/UI/Icons/wordgame/Icon").GetComponent<Image>().sprite.name);
			// No coins have arrived yet, so the wallet icon carries no badge.
			Assert.False(Shown("OS/Apps/home/UI/Icons/wallet/Badge"));

			Open("contacts");
			Assert.True(Shown("OS/Apps/contacts/UI"));
			Assert.False(Shown("OS/Apps/home/UI"));
			Assert.Equal("Mia", Text("OS/Apps/contacts/UI/List"));
		}

		[Fact]
		public void SwitchingZoomsAndBackTogglesBetweenTheLastTwoApps()
		{
			Unlock();
			Host.Tap("OS/Apps/home/UI/Icons/wallet");
			Host.Frames(3);
			// Three frames after the tap the switch is mid-animation, so home's scale lies
			// strictly between 0 and 1. A second later the wallet is at full scale and the app bar
			// carries its title.
			float scale = Host.Find("OS/Apps/home/UI").transform.localScale.x;
			Assert.True(scale > 0 && scale < 1);
			Host.Wait(1);
			Assert.True(Shown("OS/AppBar"));
			Assert.Equal("Wallet", Text("OS/AppBar/Title"));
			Assert.Equal(Vector3.one, Host.Find("OS/Apps/wallet/UI").transform.localScale);
			// The wallet was opened from home, so there is no previous app and Back stays hidden.
			Assert.False(Shown("OS/AppBar/Back"));

			// Mia's notification leads from the wallet straight to the contacts
			Host.Tap("OS/Notification/Goto");
			Host.Wait(1);
			Assert.Equal("Contacts", Text("OS/AppBar/Title"));
			// Back and Escape both return to the other of the last two apps. Wallet and contacts
			// therefore alternate instead of unwinding a longer history.
			Host.Tap("OS/AppBar/Back");
			Host.Wait(1);
			Assert.Equal("Wallet", Text("OS/AppBar/Title"));
			Host.Key(KeyCode.Escape);
			Host.Wait(1);
			Assert.Equal("Contacts", Text("OS/AppBar/Title"));

			// Going home clears that pair, so an app opened from home again shows no Back.
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Assert.False(Shown("OS/AppBar"));
			Open("news");
			Assert.False(Shown("OS/AppBar/Back"));
		}

		[Fact]
		public void BackOnHomeOpensThePowerOffPageAndBackReturnsHome()
		{
			Unlock();
			// Escape on home opens the settings app on its power-off page instead of leaving the
			// phone. A second Escape returns home, and opening settings normally shows its main
			// page again.
			Host.Key(KeyCode.Escape);
			Host.Wait(1);
			Assert.True(Shown("OS/Apps/settings/UI/Exit"));
			Assert.False(Shown("OS/Apps/settings/UI/Main"));
			Host.Key(KeyCode.Escape);
			Host.Wait(1);
			Assert.True(SmartphoneOS.instance.IsHome());
			Open("settings");
			Assert.True(Shown("OS/Apps/settings/UI/Main"));
		}

		[Fact]
		public void NotificationGoToOpensItsAppAndCloseEndsIt()
		{
			Unlock();
			// After unlocking, the greeting notification is showing with the contacts icon.
			Assert.True(Shown("OS/Notification"));
			Assert.Equal("Mia was added to your contacts.", Text("OS/Notification/Text"));
			Assert.Equal("icon-contacts", Host.Find("OS/Notification/Icon").GetComponent<Image>().sprite.name);
			Host.Tap("OS/Notification/Goto");
			Host.Wait(1);
			// Go-to dismisses the notification and switches to its app.
			Assert.False(Shown("OS/Notification"));
			Assert.True(SmartphoneOS.instance.IsCurrentApp("contacts"));

			// A notification sent while contacts is open shows after one frame. Close dismisses it
			// without switching apps.
			SmartphoneOS.instance.SendNotification("wallet", "Hello");
			Host.Frame();
			Assert.Equal("Hello", Text("OS/Notification/Text"));
			Host.Tap("OS/Notification/Close");
			Host.Frame();
			Assert.False(Shown("OS/Notification"));
			Assert.True(SmartphoneOS.instance.IsCurrentApp("contacts"));
		}

		[Fact]
		public void QueuedNotificationsCollapsePerAppAndHideAfterTheirTime()
		{
			Unlock();
			Open("contacts");
			SmartphoneOS os = SmartphoneOS.instance;
			// The queue holds, in order: two wallet messages, one for an unknown app, one for the
			// open contacts app, and one without go-to. The last two have a two-second time.
			os.SendNotification("wallet", "first");
			os.SendNotification("wallet", "second");
			os.SendNotification("nosuchapp", "lost");
			os.SendNotification("contacts", "own app", true, 2);
			os.SendNotification("news", "no go-to", false, 2);
			// The first Close dismisses whatever is in front. The two wallet messages then show as
			// one, carrying the newer text.
			Host.Tap("OS/Notification/Close");
			Host.Frame();
			Assert.Equal("second", Text("OS/Notification/Text"));
			Assert.True(Shown("OS/Notification/Goto"));
			// The unknown app's message never appears. The contacts message comes next, with go-to
			// hidden because contacts is already open.
			Host.Tap("OS/Notification/Close");
			Host.Frames(2);
			Assert.Equal("own app", Text("OS/Notification/Text"));
			Assert.False(Shown("OS/Notification/Goto"));
			// Timed messages hide on their own. Each 2.1 s wait outlasts a two-second time, so the
			// last message goes and nothing is left to show.
			Host.Wait(2.1f);
			Assert.Equal("no go-to", Text("OS/Notification/Text"));
			Assert.False(Shown("OS/Notification/Goto"));
			Host.Wait(2.1f);
			Assert.False(Shown("OS/Notification"));
		}

		[Fact]
		public void ACollapsedNotificationShowsTheNewestText()
		{
			Unlock();
			// With the greeting closed, a second wallet message sent while the first is showing
			// replaces its text instead of queueing behind it.
			Host.Tap("OS/Notification/Close");
			Host.Frame();
			SmartphoneOS.instance.SendNotification("wallet", "old");
			Host.Frame();
			SmartphoneOS.instance.SendNotification("wallet", "new");
			Host.Frame();
			Assert.Equal("new", Text("OS/Notification/Text"));
		}

		[Fact]
		public void AChangeIsCachedOnAppSwitchAndASecondStartImportsIt()
		{
			Unlock();
			// The wallet change alone does not reach the cached save. Switching apps writes it,
			// and a restart reads it back as the balance text with a thousands separator.
			WalletApp.instance.ReceiveByteCoins(4321, "GIFT", "");
			// The searched text has backslashed quotes, which matches the wallet's JSON being
			// stored as an escaped string inside the save.
			Assert.DoesNotContain("\\\"bc\\\":4321", CachedSave());
			Open("contacts");
			Assert.Contains("\\\"bc\\\":4321", CachedSave());

			Reboot();
			Open("wallet");
			Assert.Equal("4,321", Text("OS/Apps/wallet/UI/Balance"));
		}

		[Fact]
		public void CacheWritesAreDebouncedAndSyncRunsEvery120Seconds()
		{
			// Times count from the unlock. The second change lands at 50 s, making 4321 + 1 =
			// 4322. The cache still lacks 4322 at 75 s and has it at 81 s, so the write comes 25
			// to 31 s after the last change. The server copy appears between 81 and 121 s.
			Unlock();
			Host.Wait(30);
			WalletApp.instance.ReceiveByteCoins(4321, "GIFT", "");
			Host.Wait(20);
			WalletApp.instance.ReceiveByteCoins(1, "GIFT", "");
			Host.Wait(25);
			Assert.DoesNotContain("\\\"bc\\\":4322", CachedSave());
			Host.Wait(6);
			Assert.Contains("\\\"bc\\\":4322", CachedSave());
			Assert.DoesNotContain("\\\"bc\\\":4322", ServerSave());
			Host.Wait(40);
			Assert.Contains("\\\"bc\\\":4322", ServerSave());
		}

		[Fact]
		public void ANewerServerSaveIsRestoredOnceAndThePhoneReloads()
		{
			Unlock();
			WalletApp.instance.ReceiveByteCoins(4321, "GIFT", "");
			Open("settings");
			// Powering off both caches and syncs, so the server holds the 4321 balance before its
			// timestamp is moved ahead.
			Host.Tap("OS/Apps/settings/UI/Main/PowerOff");
			Host.Tap("OS/Apps/settings/UI/Exit/PowerOff");
			Host.Wait(2);
			// stamped as by a device whose clock runs 10 minutes ahead
			SmartphoneOS.SYNC_DATA_BUNDLE ahead = new SmartphoneOS.SYNC_DATA_BUNDLE();
			ahead.ImportJson(ServerSave());
			ahead.timestamp += 600000;
			cxCloud.UpdateUserSingeltonData("orion_sync", ahead.ExportJson(), null, null);
			Assert.Contains("\\\"bc\\\":4321", ServerSave());

			// the local save is dropped, as a sign-in to another device's account does
			SmartphoneOS.ClearStorage(false);
			// A fresh data folder on the same server means the new start finds only the server
			// save, which is newer, and restores it.
			Host.Reset(dataPath);
			Host.Start(SmartphoneScene.Name);
			// The sync log across both runs should read: the first run's two commits, then the
			// second run's restore and a single commit, with no second restore.
			Host.Wait(2);
			// the restored save is this phone's own: the next sync commits it
			Assert.Equal(new[] { "SyncCommit", "SyncCommit", "SyncServerRestore", "SyncCommit" },
				Regex.Matches(log.ToString(), @"Sync completed \((\w+)\)").Select(m => m.Groups[1].Value));
			// Unlocking and opening the wallet confirm that the restored balance was loaded.
			Host.Slide("OS/Unlock/Slider", 1);
			Host.Wait(0.5f);
			Open("wallet");
			Assert.Equal("4,321", Text("OS/Apps/wallet/UI/Balance"));
		}

		[Fact]
		public void PauseCountsSessionTimeAndSchedulesTheFlowWaitOnTheDevice()
		{
			Unlock();
			Open("news");
			// a flow wait, as the chapters' news start one, announcing the news on the device
			Object.FindObjectOfType<GameFlowManager>().ActivateFlowWait(60, "news");
			// The app spends ten seconds in news before the pause. The pause logs those 10 s and
			// schedules a device notification for the remaining 60 − 10 = 50 s, within half a
			// second.
			Host.Wait(10);
			Host.Pause();
			Assert.True(Logged("[analytics] app_news_end time=10"));
			NotificationManager.Notification n = NotificationManager.scheduled.Last();
			Assert.Equal("Breaking News", n.message);
			Assert.InRange(n.delay.TotalSeconds, 49.5, 50.5);

			// Resuming cancels every scheduled notification and locks the phone. The interstitial
			// ad waits for the unlock instead of showing during the next second.
			Host.Resume();
			Assert.Empty(NotificationManager.scheduled);
			Assert.True(Shown("OS/Unlock"));
			Host.Wait(1);
			Assert.False(Logged("[ads] showing interstitial"));
			Host.Slide("OS/Unlock/Slider", 1);
			Host.Frames(3);
			Assert.False(Shown("OS/Unlock"));
			Assert.True(Logged("[ads] showing interstitial"));
		}

		[Fact]
		public void PowerOffSavesSyncsAndLoadsTheMainMenu()
		{
			Unlock();
			WalletApp.instance.ReceiveByteCoins(4321, "GIFT", "");
			Open("settings");
			Host.Tap("OS/Apps/settings/UI/Main/PowerOff");
			Assert.Equal("Power off the phone?", Text("OS/Apps/settings/UI/Exit"));
			Host.Tap("OS/Apps/settings/UI/Exit/PowerOff");
			Assert.True(Shown("OS/Shutdown"));
			Host.Wait(2);
			Assert.Null(Host.Find("OS"));
			Assert.True(Shown("Menu/Play"));
			Assert.Contains("\\\"bc\\\":4321", CachedSave());
			Assert.Contains("\\\"bc\\\":4321", ServerSave());
		}

		[Fact]
		public void PushGiftReachesTheWalletOnceThePhoneIsReady()
		{
			Host.Start(SmartphoneScene.Name);
			Host.Frames(3);
			// A gift pushed before unlocking is held: the balance stays 0 until the phone is
			// ready, then the 50 coins arrive. Closing the greeting reveals the gift's own
			// message, and the wallet badge reads 1.
			Host.Execute("push bytecoins=50 message=A gift from ORION");
			Host.Wait(1);
			Assert.Equal(0, WalletApp.instance.GetBalance());
			Host.Slide("OS/Unlock/Slider", 1);
			Host.Wait(0.5f);
			Assert.Equal(50, WalletApp.instance.GetBalance());
			Host.Tap("OS/Notification/Close");
			Host.Frame();
			Assert.Equal("A gift from ORION", Text("OS/Notification/Text"));
			Assert.Equal("1", Text("OS/Apps/home/UI/Icons/wallet/Badge/Count"));
		}

		[Fact]
		public void PushGiftSentToTheMainMenuReachesThePhoneStartedFromIt()
		{
			Host.Start(OtherScenes.MainMenu);
			// A gift pushed while only the menu runs still reaches the wallet once the phone
			// started from that menu is unlocked.
			Host.Execute("push bytecoins=50");
			Host.Tap("Menu/Play");
			Host.Wait(1);
			Host.Slide("OS/Unlock/Slider", 1);
			Host.Wait(0.5f);
			Assert.Equal(50, WalletApp.instance.GetBalance());
		}

		[Fact]
		public void APauseDuringAnAdBringsNoSecondAdOnResume()
		{
			Unlock();
			SmartphoneOS.instance.OpenApp("wallet", "shop");
			Host.Wait(1);
			// Unlike the ordinary pause above, a pause and resume during the rewarded ad leaves
			// the phone unlocked.
			Host.Tap("OS/Apps/wallet/UI/Shop/Packs/RewardedAd");
			Host.Pause();
			Host.Resume();
			Host.Frame();
			Assert.False(Shown("OS/Unlock"));
		}
	}
}
