/*
 * Calls cxCloud methods the way a caller's code would and checks their results and error codes.
 * ApiTest's Ok and Fail turn a call that takes success and failure callbacks into a blocking
 * result: Answer hands both callbacks to the call and runs frames until either one fires. ApiTest
 * also creates a LocalServer only when first asked, can serve version settings and run an update
 * check, and can switch Host to a second data folder that carries a copy of this device's server
 * file. Dispose stops the server and runs one more update check with online settings turned off.
 * It then deletes the second device's folder even if the base Dispose throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LordaRel;
using LORDAVIO.AppUpdates.API;
using LORDAVIO.Cloud.API;
using UnityEngine;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The cxCloud calls as a caller's code makes them, and their error paths.
	/// </summary>
	public class CloudApiTests : ApiTest
	{
		[Fact]
		public void CallerCodeReachesEveryCloudService()
		{
			// A method group fits Ok's (success, failure) call shape directly.
			Ok<CloudResult>(cxCloud.Authenticate);
			Assert.True(cxCloud.IsAuthenticated());
			string me = cxCloud.CloudUserId();

			Ok<CloudResult>((ok, fail) => cxCloud.UpdateUserAttribute("gift-bytecoins", "500", ok, fail));
			Assert.Equal("500", Ok<CloudResultKeyPairs>(cxCloud.GetUserAttributes).keyPairs["gift-bytecoins"]);

			// Before anything is saved, the singleton data reads back as an empty string.
			Assert.Equal("", Ok<CloudResult>((ok, fail) => cxCloud.GetUserSingeltonData("save", ok, fail)).result);
			Ok<CloudResult>((ok, fail) => cxCloud.UpdateUserSingeltonData("save", "{\"level\":3}", ok, fail));
			Assert.Equal("{\"level\":3}", Ok<CloudResult>((ok, fail) => cxCloud.GetUserSingeltonData("save", ok, fail)).result);

			// CreateGlobalData answers with the new entry's id in result, and the later calls use
			// that id.
			string id = Ok<CloudResult>((ok, fail) => cxCloud.CreateGlobalData("tip", "{\"n\":1}", ok, fail)).result;
			Ok<CloudResult>((ok, fail) => cxCloud.UpdateGlobalData(id, "{\"n\":2}", ok, fail));
			Assert.Equal("{\"n\":2}", Ok<CloudResult>((ok, fail) => cxCloud.GetGlobalData(id, ok, fail)).result);
			Assert.Equal(new[] { "{\"n\":2}" }, Ok<CloudResultList>((ok, fail) => cxCloud.GetGlobalDataListByOwnerType(null, "tip", 5, ok, fail)).resultList);
			Ok<CloudResult>((ok, fail) => cxCloud.DeleteGlobalData(id, ok, fail));
			// After the delete, listing by type finds nothing.
			Assert.Empty(Ok<CloudResultList>((ok, fail) => cxCloud.GetGlobalDataListByType("tip", 5, ok, fail)).resultList);

			Ok<CloudResult>((ok, fail) => cxCloud.PostToLeaderboard("best", 70, "{\"n\":1}", ok, fail));
			CloudLeaderboardItem top = Ok<CloudResultLeaderboard>((ok, fail) => cxCloud.GetLeaderboardList("best", 0, 9, ok, fail)).leaderboard.Single();
			// With a single post, the entry ranks 1 and is owned by the authenticated user.
			Assert.Equal((70L, 1, me, "{\"n\":1}"), (top.score, top.rank, top.owner, top.data));

			string script = Ok<CloudResult>((ok, fail) => cxCloud.RunServerScript("grant", new Dictionary<string, object> { { "coins", 5 }, { "to", "me \"too\"" }, { "double", true } }, ok, fail)).jsonData;
			// The arguments reach the script as JSON with the inner quotes escaped, and they come
			// back under "response".
			Assert.Contains("\"response\":{\"coins\":5,\"to\":\"me \\\"too\\\"\",\"double\":true}", script);
			Ok<CloudResult>((ok, fail) => cxCloud.IncrementUserStat("wins", ok, fail));
			// The second increment answers 2, so a stat starts at zero and each call adds one.
			Assert.Equal(2, Ok<CloudResult>((ok, fail) => cxCloud.IncrementUserStat("wins", ok, fail)).resultValue);
			Assert.Equal(1, Ok<CloudResult>((ok, fail) => cxCloud.IncrementGlobalStat("rounds", ok, fail)).resultValue);

			// Index 1 is level 2, because the list is indexed from zero.
			CloudXPLevelItem miner = Ok<CloudResultXPLevels>(cxCloud.GetXpLevelsMetaData).levels[1];
			Assert.Equal((2, "Miner", 100, 500), (miner.level, miner.name, miner.xpRequired, miner.rewards.currencies["bytecoins"]));
			Assert.Equal(0, Ok<CloudResultCurrencies>(cxCloud.GetVirtualCurrencies).currencies["bytecoins"]);
			AccountIdentities ids = Ok<AccountIdentities>(cxCloud.GetAccountIdentities);
			// The profile id equals the cloud user id, and an anonymous session has no email.
			Assert.Equal((me, ""), (ids.profileId, ids.email));
			Assert.Equal(new[] { "Anonymous" }, ids.accountServices);
		}

		[Fact]
		public void AnUnreadableRequestFailsAndTheOtherCallsOfItsFrameStillAnswer()
		{
			Ok<CloudResult>(cxCloud.Authenticate);
			CloudResult error = null;
			CloudResultKeyPairs attributes = null;
			// The body is not JSON, so the request fails with 40001, while the attributes call
			// made in the same frame must still answer.
			cxCloud.CreateGlobalData("tip", "not json", null, e => error = e);
			cxCloud.GetUserAttributes(r => attributes = r, null);
			Until(() => error != null && attributes != null);
			Assert.Equal(40001, error.errorCode);
		}

		[Fact]
		public void ProductsCarryTheirStorePrices()
		{
			Ok<CloudResult>(cxCloud.Authenticate);
			CloudIapProduct coins = Ok<CloudResultIapProducts>(cxCloud.GetIapProducts).products.First(p => p.productId == "coins_10");
			Assert.Equal(("$0.99", 0.99m, "USD"), (coins.displayPrice, coins.price, coins.currency));
		}

		[Fact]
		public void LinkingAnEmailNeedsAnAuthenticatedSession()
		{
			AccountEmailPassword account = new AccountEmailPassword();
			account.SetCredentials("ann@example.com", "secret1");
			// Without Authenticate, linking fails with 1000000.
			Assert.Equal(1000000, Fail<CloudResult>(account.LinkAccount).errorCode);
		}
	}

	/// <summary>
	/// SDK calls from a caller's code, answered through the frames; a local server and a second
	/// device when a test needs them.
	/// </summary>
	public abstract class ApiTest : PhoneTest
	{
		LocalServer _server;
		string _otherDevice;

		/// <summary>
		/// Runs the call until it answers; fails the test if the call failed.
		/// </summary>
		protected static T Ok<T>(Action<Action<T>, Action<CloudResult>> call) where T : class
		{
			T result;
			CloudResult error = Answer(call, out result);
			// The assertion message carries the error's code and text.
			Assert.True(error == null, error == null ? null : error.errorCode + " " + error.errorMessage);
			return result;
		}

		protected static CloudResult Fail<T>(Action<Action<T>, Action<CloudResult>> call) where T : class
		{
			T result;
			CloudResult error = Answer(call, out result);
			Assert.NotNull(error);
			return error;
		}

		static CloudResult Answer<T>(Action<Action<T>, Action<CloudResult>> call, out T result) where T : class
		{
			T ok = null;
			CloudResult error = null;
			bool done = false;
			// Either callback ends the wait. The success value stays null on failure, and the
			// error stays null on success.
			call(r => { ok = r; done = true; }, e => { error = e; done = true; });
			Until(() => done);
			result = ok;
			return error;
		}

		protected LocalServer Server()
		{
			// The server is created on first use, so Dispose only has something to shut down if a
			// test asked for it.
			return _server ?? (_server = new LocalServer());
		}

		/// <summary>
		/// Serves the online settings with one version entry (its attributes given) and checks them.
		/// </summary>
		protected UpdateStatus CheckVersions(string version)
		{
			// The version's attributes are spliced into the XML as given, and the store url points
			// back at this server.
			Server().Serve("/settings.xml", "<settings><versions><version " + version + " store_url=\"" + Server().url + "store\"/></versions></settings>");
			CxApi.Settings.BuildProfile.onlineSettingsURL = Server().url + "settings.xml?r=@@rnd@@";
			UpdateStatus? status = null;
			cxAppUpdates.CheckForUpdates(s => status = s, null);
			Until(() => status != null);
			// The status is nullable so that Until can wait for the callback to set it.
			return status.Value;
		}

		/// <summary>
		/// A fresh device: its own data folder, holding a copy of this device's server.
		/// </summary>
		protected void OtherDevice()
		{
			_otherDevice = Directory.CreateTempSubdirectory("orion-test").FullName;
			// The new device gets the same server file, so both devices talk to one server.
			File.Copy(Path.Combine(dataPath, "braincloud-server.json"), Path.Combine(_otherDevice, "braincloud-server.json"));
			Host.Reset(_otherDevice);
		}

		public override void Dispose()
		{
			try
			{
				if (_server != null)
				{
					_server.Dispose();
					// no update status is left behind for the next test
					CxApi.Settings.BuildProfile.onlineSettings = false;
					cxAppUpdates.CheckForUpdates(null, null);
				}
				base.Dispose();
			}
			finally
			{
				// In finally, so the second folder is removed even when base.Dispose fails its log
				// assertion.
				if (_otherDevice != null) Directory.Delete(_otherDevice, true);
			}
		}
	}
}
