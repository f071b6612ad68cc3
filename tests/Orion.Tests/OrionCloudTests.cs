/*
 * Tests OrionCloud, the game's link to the cloud services, through ApiTest's helpers. Cloud adds
 * an OrionCloud and runs one frame so it starts. Save builds a sync bundle with a timestamp and a
 * home-app usage time, and Sync waits on the callback and returns the result. The email test
 * switches to a second device between linking and restoring.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using LORDAVIO.Cloud.API;
using UnityEngine;
using Xunit;
using static SmartphoneOS.SyncStatus;

namespace Orion.Tests
{
	/// <summary>
	/// OrionCloud, the game's link to the cloud: the forced save sync and the email account.
	/// </summary>
	public class OrionCloudTests : ApiTest
	{
		[Fact]
		public void AForcedSyncReplacesTheServersNewerSave()
		{
			OrionCloud cloud = Cloud();
			Sync(cloud, Save(100, 1), false);
			// The first save has timestamp 100, yet the forced save with 50 is still committed.
			Assert.Equal(SyncCommit, Sync(cloud, Save(50, 2), true).status);
			// An unforced sync with timestamp 40 gets the server's copy back, and its home time of
			// 2 shows the forced save replaced the one from 100.
			Assert.Equal(2L, Sync(cloud, Save(40, 3), false).bundle.appUsage["home"]);
		}

		[Fact]
		public void EmailAccountRestoresOnAnotherDeviceInPlaceOfItsSave()
		{
			OrionCloud cloud = Cloud();
			// The restore callback takes no value, so it is adapted to Ok's string callback.
			Ok<string>((ok, fail) => cloud.LinkEmailAccount("ann@example.com", "secret1", () => ok(""), fail));
			string ann = cxCloud.CloudUserId();

			OtherDevice();
			cloud = Cloud();
			// A local save is put on the new device so the restore can be seen to remove it.
			ObscuredPrefs.SetString(SmartphoneOS.GetLocalStorageSlot(), "{}");
			Ok<string>((ok, fail) => cloud.RestoreEmailAccount("ann@example.com", "secret1", () => ok(""), fail));
			Assert.Equal((ann, "ann@example.com", false), (cxCloud.CloudUserId(), cloud.GetCachedLinkedEmailAccount(), ObscuredPrefs.HasKey(SmartphoneOS.GetLocalStorageSlot())));
		}

		[Fact]
		public void OneCloudLivesAcrossScenes()
		{
			OrionCloud first = Cloud();
			OrionCloud copy = Cloud();
			// The second OrionCloud has been destroyed, so only one remains.
			Assert.False(copy);
			// Starting another scene keeps the first instance alive.
			Host.Start(OtherScenes.VersionError);
			Assert.Same(first, Object.FindObjectOfType<OrionCloud>());
		}

		static OrionCloud Cloud()
		{
			OrionCloud cloud = new GameObject("OrionCloud").AddComponent<OrionCloud>();
			Host.Frame();
			return cloud;
		}

		static SmartphoneOS.SYNC_DATA_BUNDLE Save(long timestamp, long homeTime)
		{
			SmartphoneOS.SYNC_DATA_BUNDLE save = new SmartphoneOS.SYNC_DATA_BUNDLE { timestamp = timestamp };
			save.appUsage["home"] = homeTime;
			return save;
		}

		static SmartphoneOS.SYNC_RESULT Sync(OrionCloud cloud, SmartphoneOS.SYNC_DATA_BUNDLE save, bool force)
		{
			SmartphoneOS.SYNC_RESULT result = null;
			cloud.Sync(save, r => result = r, force);
			Until(() => result != null);
			return result;
		}
	}
}
