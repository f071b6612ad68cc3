using CodeStage.AntiCheat.ObscuredTypes;
using LORDAVIO.AppUpdates.API;
using LORDAVIO.Cloud.API;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static SmartphoneOS.SyncStatus;

namespace Orion.Tests
{
	/// <summary>
	/// OrionCloud, the game's link to the cloud: the save sync outcomes (job 5), products and the
	/// amount spent, and the email account.
	/// </summary>
	public class OrionCloudTests : ApiTest
	{
		[Fact]
		public void SyncCommitsUnlessTheServerHoldsANewerSave()
		{
			OrionCloud cloud = Cloud();
			SmartphoneOS.SYNC_RESULT result = Sync(cloud, Save(100, 1), false);
			Assert.Equal((SyncCommit, 100L), (result.status, result.bundle.timestamp));

			// an older save gets the server's back
			result = Sync(cloud, Save(50, 2), false);
			Assert.Equal((SyncServerRestore, 100L, 1L), (result.status, result.bundle.timestamp, result.bundle.appUsage["home"]));

			// forced, the older save replaces the server's
			Assert.Equal(SyncCommit, Sync(cloud, Save(50, 2), true).status);
			Assert.Equal(2L, Sync(cloud, Save(40, 3), false).bundle.appUsage["home"]);
		}

		[Fact]
		public void SyncIsRefusedWhileAnUpdateIsRequired()
		{
			OrionCloud cloud = Cloud();
			Assert.Equal(UpdateStatus.UpdateRequired, CheckVersions("version=\"2.0.0\" min_version=\"2.0.0\""));

			Assert.Equal(SyncVersionError, Sync(cloud, Save(100, 1), true).status);
			Assert.Equal("", Ok<CloudResult>((ok, fail) => cxCloud.GetUserSingeltonData("orion_sync", ok, fail)).result);
		}

		[Fact]
		public void PurchasesAddTheirPriceToTheAmountSpent()
		{
			OrionCloud cloud = Cloud();
			bool loaded = false;
			cloud.LoadProducts(() => loaded = true, null);
			Assert.True(cloud.products == null && cloud.IsLoadingProducts());
			Until(() => loaded);
			Assert.Equal((6, false), (cloud.products.Count, cloud.IsLoadingProducts()));
			Assert.Null(cloud.GetLoadedProduct("coins_99"));

			CloudIapProduct coins = cloud.GetLoadedProduct("coins_10");
			Fail<CloudIapProduct>((ok, fail) => cloud.PurchaseProduct(coins, ok, fail));
			Assert.Equal(0m, cloud.GetAmountSpent());
			UnityPurchasing.ApproveNextPurchase();
			Ok<CloudIapProduct>((ok, fail) => cloud.PurchaseProduct(coins, ok, fail));
			UnityPurchasing.ApproveNextPurchase();
			Ok<CloudIapProduct>((ok, fail) => cloud.PurchaseProduct(cloud.GetLoadedProduct("coins_20"), ok, fail));
			Assert.Equal(2.98m, cloud.GetAmountSpent());

			Host.Reset(dataPath);
			Assert.Equal(2.98m, Cloud().GetAmountSpent());
		}

		[Fact]
		public void EmailAccountRestoresOnAnotherDeviceInPlaceOfItsSave()
		{
			OrionCloud cloud = Cloud();
			Ok<string>((ok, fail) => cloud.LinkEmailAccount("ann@example.com", "secret1", () => ok(""), fail));
			Assert.Equal("ann@example.com", cloud.GetCachedLinkedEmailAccount());
			string ann = cxCloud.CloudUserId();
			Ok<string>((ok, fail) => cloud.ResetPasswordEmailAccount("ann@example.com", () => ok(""), fail));
			Assert.Equal(40208, Fail<string>((ok, fail) => cloud.ResetPasswordEmailAccount("bob@example.com", () => ok(""), fail)).errorCode);

			OtherDevice();
			cloud = Cloud();
			ObscuredPrefs.SetString(SmartphoneOS.GetLocalStorageSlot(), "{}");
			Assert.Equal(40307, Fail<string>((ok, fail) => cloud.RestoreEmailAccount("ann@example.com", "wrong", () => ok(""), fail)).errorCode);
			Assert.Equal("", cloud.GetCachedLinkedEmailAccount());

			Ok<string>((ok, fail) => cloud.RestoreEmailAccount("ann@example.com", "secret1", () => ok(""), fail));
			Assert.Equal((ann, "ann@example.com", false), (cxCloud.CloudUserId(), cloud.GetCachedLinkedEmailAccount(), ObscuredPrefs.HasKey(SmartphoneOS.GetLocalStorageSlot())));
		}

		[Fact]
		public void OneCloudLivesAcrossScenes()
		{
			OrionCloud first = Cloud();
			OrionCloud copy = Cloud();
			Assert.False(copy);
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
