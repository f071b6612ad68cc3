using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using LORDAVIO.AppUpdates.API;
using LORDAVIO.AppUpdates.Behaviours;
using LordaRel;
using LORDAVIO.Cloud.API;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// Base of the scene tests: the example's scenes and commands registered, the log captured (a
	/// script that throws fails the test), and the phone started and slid open as a player does.
	/// </summary>
	public abstract class PhoneTest : HostTest
	{
		readonly TextWriter _console = Console.Out;
		protected readonly StringWriter log = new StringWriter();
		LocalServer _server;

		protected PhoneTest()
		{
			Console.SetOut(log);
			Program.Setup();
		}

		public override void Dispose()
		{
			Console.SetOut(_console);
			if (_server != null)
			{
				_server.Dispose();
				// a check with no server leaves no update status behind for the next test
				cxAppUpdates.CheckForUpdates(null, null);
				ForgetUpdateChecks();
			}
			base.Dispose();
			Assert.DoesNotContain("Exception:", log.ToString());
		}

		/// <summary>
		/// Starts the phone and slides it open.
		/// </summary>
		protected void Unlock()
		{
			Host.Start(SmartphoneScene.Name);
			Host.Wait(1);
			Host.Slide("OS/Unlock/Slider", 1);
			Host.Wait(0.5f);
		}

		/// <summary>
		/// A second start of the phone on the data the first one left.
		/// </summary>
		protected void Reboot()
		{
			Host.Reset(dataPath);
			Unlock();
		}

		/// <summary>
		/// Taps the app's icon on the home screen and waits until it is open.
		/// </summary>
		protected static void Open(string appid)
		{
			Host.Tap("OS/Apps/home/UI/Icons/" + appid);
			Host.Wait(1);
		}

		protected static T App<T>(string appid) where T : SmartphoneApp
		{
			return (T)SmartphoneOS.instance.GetApp(appid);
		}

		protected static string Text(string path)
		{
			return Host.Find(path).GetComponent<Text>().text;
		}

		protected static bool Shown(string path)
		{
			GameObject go = Host.Find(path);
			return go != null && go.activeInHierarchy;
		}

		protected bool Logged(string line)
		{
			return log.ToString().Contains(line);
		}

		/// <summary>
		/// The phone's save as this device caches it.
		/// </summary>
		protected static string CachedSave()
		{
			return ObscuredPrefs.GetString(SmartphoneOS.GetLocalStorageSlot());
		}

		/// <summary>
		/// The phone's save as the server holds it.
		/// </summary>
		protected static string ServerSave()
		{
			string save = null;
			cxCloud.GetUserSingeltonData("orion_sync", r => save = r.result, e => save = "error " + e.errorCode);
			Host.Frames(3);
			return save;
		}

		/// <summary>
		/// Sets a shared variable of the build's settings (as a build made with it would have it) for
		/// this run; call it before the scene starts.
		/// </summary>
		protected static void SetVariable(string name, string value)
		{
			CxApi.IsInitDone();
			CoreSettings settings = (CoreSettings)typeof(CxApi).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			settings.defaultSharedVariables = settings.defaultSharedVariables.Where(v => v.name != name)
				.Append(new BuildProfile.DefaultLocalVariable { name = name, value = value }).ToArray();
		}

		/// <summary>
		/// The checkers' last check time is static and outlives a test's world: a new run starts without one.
		/// </summary>
		static void ForgetUpdateChecks()
		{
			typeof(AppUpdateChecker).GetField("_lastCheck", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
		}

		/// <summary>
		/// Serves the online settings on 127.0.0.1, with the given minimum and latest versions, and
		/// points the build profile there; answers the store page's address.
		/// </summary>
		protected string ServeVersions(string version, string minVersion)
		{
			ForgetUpdateChecks();
			_server = new LocalServer();
			string store = _server.url + "store";
			_server.Serve("/settings.xml", "<settings><versions><version profile=\"default\" version=\"" + version + "\" min_version=\""
				+ minVersion + "\" store_url=\"" + store + "\"/></versions></settings>");
			CxApi.Settings.BuildProfile.onlineSettingsURL = _server.url + "settings.xml?r=@@rnd@@";
			return store;
		}

		/// <summary>
		/// Puts the cards on top of the blackjack table's shoe, to be dealt in this order.
		/// </summary>
		protected static void Shoe(params CardData.Rank[] ranks)
		{
			var shoe = Host.Find("@BlackJack/Game").GetComponent<BlackjackGame>().shoe;
			for (int i = ranks.Length - 1; i >= 0; i--) shoe.Add(new CardData { rank = ranks[i] });
		}

		/// <summary>
		/// Runs frames until the condition holds (at most five minutes of frames and 30 s of real time).
		/// </summary>
		protected static void Until(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			for (int i = 0; i < 9000 && !done() && DateTime.Now < end; i++)
			{
				Host.Frame();
				if (i > 30) Thread.Sleep(5);
			}
			Assert.True(done());
		}
	}
}
