/*
 * Covers the wallet app from the phone's side: coins received and spent, the shop's purchase and
 * ad paths, smart contract payments and their panels, a cloud gift attribute, and the Bytecoins
 * badge shown in the games. Every test starts from Home, which unlocks the phone and closes the
 * greeting so that the next notification shown is the one under test. Balances are checked both
 * through WalletApp.instance and through the formatted text in the UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The wallet's balance, shop, smart contracts and cloud gift, and the Bytecoins badge of the
	/// games.
	/// </summary>
	public class WalletTests : PhoneTest
	{
		/// <summary>
		/// These are path prefixes for the home icon's badge, the shop panel and the numbered
		/// contract panels. Contract panels take a 1-based index appended to the prefix.
		/// </summary>
		const string Badge = "OS/Apps/home/UI/Icons/wallet/Badge";
		const string Shop = "OS/Apps/wallet/UI/Shop";
		const string Contract = "OS/Apps/wallet/UI/Contracts/Contract";

		/// <summary>
		/// The phone open on home with Mia's greeting closed.
		/// </summary>
		void Home()
		{
			Unlock();
			Host.Tap("OS/Notification/Close");
			Host.Frame();
		}

		[Fact]
		public void CoinsReceivedElsewhereNotifyAndBadgeTheWalletThatShowsThem()
		{
			Home();
			// Outside the wallet, each payment received notifies and raises the home badge. A new
			// contract raises the badge as well, and opening the wallet clears it.
			WalletApp.instance.ReceiveByteCoins(1500, "Mia", "Welcome");
			Host.Frame();
			Assert.Equal("You received 1,500 Bytecoins.", Text("OS/Notification/Text"));
			Assert.Equal("1", Text(Badge + "/Count"));
			WalletApp.instance.CreateSmartContract("deal", "Mia", "Deal", 100);
			Host.Frame();
			Assert.Equal("2", Text(Badge + "/Count"));

			Open("wallet");
			Assert.Equal("1,500", Text("OS/Apps/wallet/UI/Balance"));
			Assert.False(Shown(Badge));
		}

		[Fact]
		public void InsideTheWalletOnlyGiftsAndPurchasesNotifyAndSpendingNeedsTheBalance()
		{
			Home();
			Open("wallet");
			WalletApp w = WalletApp.instance;
			// Inside the wallet, a payment from a contact stays silent. The purchase call, passed
			// false as its last argument, does notify.
			w.ReceiveByteCoins(300, "Mia", "share");
			Host.Frame();
			Assert.False(Shown("OS/Notification"));
			w.ReceiveByteCoins(200, "IAP", "pack", false);
			Host.Frame();
			Assert.Equal("You received 200 Bytecoins.", Text("OS/Notification/Text"));

			bool? spent = null;
			// Spending 501 of a 500 balance answers false and leaves the balance unchanged.
			// Spending exactly 500 answers true, and the next frame shows 0.
			w.SpendByteCoins(501, "Viktor", "loan", ok => spent = ok);
			Assert.False(spent);
			Assert.Equal(500, w.GetBalance());
			w.SpendByteCoins(500, "Viktor", "loan", ok => spent = ok);
			Assert.True(spent);
			Host.Frame();
			Assert.Equal("0", Text("OS/Apps/wallet/UI/Balance"));
		}

		[Fact]
		public void ShopListsStorePricesRefusesUnpaidAndGrantsEachPackItsCoins()
		{
			Home();
			// The page name also matches in upper case: the packs show and the plain wallet page
			// is hidden. Prices show in store format.
			SmartphoneOS.instance.OpenApp("wallet", "SHOP");
			Host.Wait(1);
			Assert.True(Shown(Shop + "/Packs"));
			Assert.False(Shown("OS/Apps/wallet/UI/Wallet"));
			Assert.Equal("$1.99", Text(Shop + "/Packs/Products/coins_20/@@price"));
			Assert.True(Shown(Shop + "/Packs/RewardedAd"));

			// Without an approved purchase, the tap changes nothing: no processing panel appears,
			// no coins arrive and the shop stays open.
			Host.Tap(Shop + "/Packs/Products/coins_20");
			Host.Frames(3);
			Assert.False(Shown("OS/Apps/wallet/UI/Processing"));
			Assert.Equal(0, WalletApp.instance.GetBalance());
			Assert.True(Shown(Shop));

			// each pack grants the coins its store title names
			int[] coins = { 15000, 40000, 100000, 204000, 520000, 1100000 };
			// The loop buys packs coins_10 to coins_60 in turn, approving each purchase first, and
			// the running total reaches 1,979,000. Each grant closes the shop, so the loop reopens
			// it by message and closes the notification before the next tap.
			int total = 0;
			for (int i = 0; i < coins.Length; i++)
			{
				UnityPurchasing.ApproveNextPurchase();
				Host.Tap(Shop + "/Packs/Products/coins_" + (i + 1) + "0");
				Host.Frames(5);
				total += coins[i];
				Assert.Equal(total, WalletApp.instance.GetBalance());
				Assert.Equal("You received " + FormatUtil.FormatNumber(coins[i]) + " Bytecoins.", Text("OS/Notification/Text"));
				Assert.False(Shown(Shop));
				Host.Find("OS/Apps/wallet").SendMessage("ActivateShop", true);
				Host.Tap("OS/Notification/Close");
				Host.Frame();
			}
			// The cloud's recorded spend across the six packs is 77.94.
			Assert.Equal(77.94m, Object.FindObjectOfType<OrionCloud>().GetAmountSpent());
			// a paying player sees no more ads
			Assert.False(Shown(Shop + "/Packs/RewardedAd"));
		}

		[Fact]
		public void RewardedAdGivesAHundredDonateOpensItsLinkAndTopUpAddsTenThousand()
		{
			Home();
			SmartphoneOS.instance.OpenApp("wallet", "shop");
			Host.Wait(1);
			// The rewarded ad pays 100 within the 1.5 s waited here.
			Host.Tap(Shop + "/Packs/RewardedAd");
			Host.Wait(1.5f);
			Assert.Equal(100, WalletApp.instance.GetBalance());
			Assert.Equal("You received 100 Bytecoins.", Text("OS/Notification/Text"));

			Host.Tap(Shop + "/Packs/Donate");
			Assert.True(Logged("OpenURL http://127.0.0.1:8080/donate"));
			// the test top-up has no button in the start: only a test calls it
			WalletApp.instance.OnClickTestTopUp();
			Host.Frame();
			// Top-up adds 10,000 to the 100 already held and closes the shop.
			Assert.Equal("10,100", Text("OS/Apps/wallet/UI/Balance"));
			Assert.False(Shown(Shop));
		}

		[Fact]
		public void ContractPaymentsNotifyTheShareAndThePanelTellsTheContract()
		{
			Home();
			WalletApp w = WalletApp.instance;
			w.CreateSmartContract("mia", "Mia", "Mining share with Mia.", 2000, 0.5f);
			// A payment of 1,000 under a 50% share credits 500. The notification, queued behind
			// the greeting, spells out that arithmetic.
			w.ProcessSmartContractPayment("mia", 1000);
			Host.Tap("OS/Notification/Close");
			Host.Frame();
			Assert.Equal("Smart contract payment\n50% of 1,000 = <b>500</b>", Text("OS/Notification/Text"));
			Assert.Equal(500, w.GetBalance());
			// new terms for the same contract keep what is paid
			w.CreateSmartContract("mia", "Mia", "Mining share with Mia.", 4000, 0.5f);

			Open("wallet");
			// The panel shows the second call's terms, 4,000 in total with 50% payable as 2,000.
			// Alongside them it shows the 1,000 already paid.
			Assert.Equal("1", Text("OS/Apps/wallet/UI/Wallet/Contracts/Count"));
			Host.Tap("OS/Apps/wallet/UI/Wallet/Contracts");
			Assert.Equal("ACTIVE", Text(Contract + "1/@@status@@"));
			Assert.True(Shown(Contract + "1/@@bg-active@@"));
			Assert.Equal("MINING SHARE WITH MIA.", Text(Contract + "1/@@description@@"));
			Assert.Equal("Mining share with Mia, buyer is <b>Mia</b>. The total contract amount is <b>4,000</b> of which is paid <b>1,000</b>."
				+ " The amount payable to you is <b>50%</b> <b>(2,000)</b>.", Text(Contract + "1/@@contract@@"));
			Assert.False(Shown(Contract + "2"));
			Host.Tap("OS/Apps/wallet/UI/Contracts/Close");
			Assert.False(Shown("OS/Apps/wallet/UI/Contracts"));
		}

		[Fact]
		public void SharesRoundUpWhenReceivedAndDownWhenPaid()
		{
			Home();
			WalletApp w = WalletApp.instance;
			w.CreateSmartContract("in", "Mia", "In", 5000, 0.5f);
			// Incoming, 50% of 999 is 499.5 and is credited as 500. Outgoing from that 500, 499.5
			// is paid as 499, leaving 1.
			w.ProcessSmartContractPayment("in", 999);
			Assert.Equal(500, w.GetBalance());
			w.CreateSmartContract("out", "@me", "Viktor", "Out", 5000, 0.5f);
			w.ProcessSmartContractPayment("out", 999);
			Assert.Equal(1, w.GetBalance());
			// a share the balance can't cover pays nothing toward the contract
			w.ProcessSmartContractPayment("out", 5000);
			Assert.False(w.IsSmartContractPaid("out"));
		}

		[Fact]
		public void PanelsShowPaidCancelledAndBuyerlessContractsAndDeletedOnesGo()
		{
			Home();
			WalletApp w = WalletApp.instance;
			// Four contracts are created: a is completed, b is deactivated with a zero amount, c
			// has no buyer and d is ordinary. The count reads 3 and the panels show a, b and c.
			// Once a is deleted and the wallet reopened, b comes first and d takes the third
			// panel.
			w.CreateSmartContract("a", "Viktor", "Loan.", 600);
			w.CompleteSmartContract("a", false);
			w.CreateSmartContract("b", "Mia", "Bet", 0, 0.25f);
			w.DeactivateSmartContract("b");
			w.CreateSmartContract("c", "", "Open offer", 100);
			w.CreateSmartContract("d", "Mia", "Hidden", 100);
			Open("wallet");
			Host.Tap("OS/Apps/wallet/UI/Wallet/Contracts");
			Assert.Equal("3", Text("OS/Apps/wallet/UI/Wallet/Contracts/Count"));
			Assert.Equal("PAID", Text(Contract + "1/@@status@@"));
			Assert.True(Shown(Contract + "1/@@bg-paid@@"));
			Assert.False(Shown(Contract + "1/@@bg-cancelled@@"));
			// The paid text reports the full 600 as paid. A zero-amount share contract describes
			// its share of the contract value instead of a total.
			Assert.Equal("Loan, buyer is <b>Viktor</b>. The total contract amount is <b>600</b> of which is paid <b>600</b>.", Text(Contract + "1/@@contract@@"));
			Assert.Equal("CANCELLED", Text(Contract + "2/@@status@@"));
			Assert.Equal("Bet, buyer is <b>Mia</b>. The amount payable to you is <b>25%</b> of the contract value.", Text(Contract + "2/@@contract@@"));
			Assert.Equal("Open offer currently has NO buyer. The total contract amount is <b>100</b>.", Text(Contract + "3/@@contract@@"));

			w.DeleteSmartContract("a");
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Open("wallet");
			Host.Tap("OS/Apps/wallet/UI/Wallet/Contracts");
			Assert.Equal("CANCELLED", Text(Contract + "1/@@status@@"));
			Assert.Equal("Hidden, buyer is <b>Mia</b>. The total contract amount is <b>100</b>.", Text(Contract + "3/@@contract@@"));
		}

		[Fact]
		public void CloudGiftIsClearedThenGrantedOnWalletOpen()
		{
			Home();
			OrionCloud oc = Object.FindObjectOfType<OrionCloud>();
			// A gift attribute set on the cloud user is granted when the wallet opens, then set to
			// empty. Reopening the wallet therefore grants nothing more.
			oc.UpdateUserAttribute("gift-bytecoins", "250", () => { }, null);
			Host.Frames(3);
			Open("wallet");
			Assert.Equal("250", Text("OS/Apps/wallet/UI/Balance"));
			Assert.Equal("You received 250 Bytecoins.", Text("OS/Notification/Text"));
			Dictionary<string, string> attributes = null;
			oc.GetUserAttributes(a => attributes = a, null);
			Host.Frames(3);
			Assert.Equal("", attributes["gift-bytecoins"]);

			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Open("wallet");
			Assert.Equal(250, WalletApp.instance.GetBalance());
		}

		[Fact]
		public void BadgeShowsTheBalanceWarnsOutOfFundsAndOpensTheShop()
		{
			Home();
			Open("mining");
			const string b = "OS/Apps/mining/UI/Bytecoins";
			// At zero, the badge warns Out of Funds and animates the shop hand. Receiving coins
			// hides both.
			Assert.Equal("0", Text(b + "/Amount"));
			Assert.Equal("Out of Funds", Text(b + "/Message/Text"));
			Assert.True(Host.Find(b + "/Shop/Hand").GetComponent<Animation>().enabled);

			BytecoinsBadge badge = Host.Find(b).GetComponent<BytecoinsBadge>();
			badge.Receive(120, "Mia");
			Host.Frame();
			Assert.Equal("120", Text(b + "/Amount"));
			Assert.False(Shown(b + "/Message"));
			Assert.False(Host.Find(b + "/Shop/Hand").GetComponent<Animation>().enabled);
			bool? spent = null;
			// Spending 121 of 120 answers false and shows Insufficient Funds, which is hidden
			// again by 6.1 s. A spend of 20 without a callback then leaves 100.
			badge.Spend(121, "slots", null, ok => spent = ok);
			Assert.False(spent);
			Assert.Equal("Insufficient Funds", Text(b + "/Message/Text"));
			Assert.True(Shown(b + "/Message"));
			Host.Wait(6.1f);
			Assert.False(Shown(b + "/Message"));
			badge.Spend(20, "slots");
			Host.Frame();
			Assert.Equal("100", Text(b + "/Amount"));

			// The badge's shop button switches to the wallet on its shop packs.
			Host.Tap(b + "/Shop");
			Host.Wait(1);
			Assert.True(SmartphoneOS.instance.IsCurrentApp("wallet"));
			Assert.True(Shown(Shop + "/Packs"));
		}
	}
}
