/*
 * Phone app that keeps the player's Bytecoin balance and a set of smart contracts, and sells coin
 * packs through in-app purchases and rewarded ads. Balance and contracts live in a serialisable
 * state object that OnExportData turns into JSON and OnImportData restores, and each change to
 * them ends in NotifyDataChange. InitApp must run first: it sets the static instance, hooks the ad
 * reward event and looks up the cloud service and contact actors that later methods use. Products
 * are requested on init and open, then OnUpdate fills them into the shop once the cloud service
 * has them. Contract payments move coins through ReceiveByteCoins and SpendByteCoins, which also
 * report analytics.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LORDAVIO.Cloud.API;

public class WalletApp : SmartphoneApp
{
	[Header("Wallet App")]
	public Text txtBytecoins;
	public GameObject rootWallet;
	public Transform rootProducts;
	public GameObject rootContracts;
	public Transform[] contracts;
	public Button butContracts;
	public Text txtContractCount;
	public GameObject rootShop;
	public GameObject rootShopPacks;
	public GameObject rootShopVIP;
	public GameObject rootProcessingPayment;
	public Button buttonDonate;
	public Button buttonRewardedAd;

	/// <summary>
	/// Live balance. Every receive and spend keeps it equal to _state.bc, and import reloads it
	/// from there.
	/// </summary>
	private int _byteCoins = 0;
	/// <summary>
	/// This flag and _notifiedContract feed BadgeCountState, and OnOpen clears both.
	/// </summary>
	private bool _notified = false;
	private bool _notifiedContract = false;
	/// <summary>
	/// True while a purchase is in flight. It blocks new purchases and holds OnClose open until the
	/// store replies.
	/// </summary>
	private bool _processingPayment = false;
	/// <summary>
	/// Set once PopulateProducts has run against a loaded product list. After that, products are
	/// neither requested nor repopulated again.
	/// </summary>
	private bool _productInitDone = false;
	private SmartphoneOS.APP_SYNC_DATA _data;
	private OrionCloud _oc;
	private ContactActor[] _actors;
	/// <summary>
	/// Replaces the default 100-coin ad reward. Each ShowRewardedVideo call overwrites it, so a
	/// call with no callback restores the default.
	/// </summary>
	private System.Action<bool> _onCustomRewardAd;

	public static WalletApp instance;
	/// <summary>
	/// Static, so all instances share it. An IAP sets it, and the next spend consumes it to send
	/// one extra analytics event.
	/// </summary>
	private static bool _paymentJustMade = false;

	/// <summary>
	/// Everything OnExportData saves: bc mirrors the balance, s accumulates each amount spent, r
	/// each amount received, and contracts maps a contract id to its info.
	/// </summary>
	private class WALLET_STATE : DataObject
	{
		public int bc;
		public int s;
		public int r;
		public Dictionary<string, SmartContractInfo> contracts = new Dictionary<string, SmartContractInfo>();
	}

	private WALLET_STATE _state = new WALLET_STATE();

	public class SmartContractInfo
	{
		public string payerId;
		public string payeeId;
		public int amount;
		public int amountPaid;
		public float share;
		public string description;
		public bool active;
	}

	public override void InitApp(SmartphoneOS osReference)
	{
		instance = this;

		if (AdSettings.SupportsRewardedAd())
		{
			LordaRel.CxApi.Ads.CacheRewardedVideo();
		}
		// Paired with the removal in OnShutdown.
		LordaRel.CxApi.Ads.OnReward += AdsOnOnReward;

		// Product entries stay hidden until PopulateProducts finds a matching loaded product.
		for (int i = 0; i < rootProducts.childCount; i++)
		{
			rootProducts.GetChild(i).gameObject.SetActive(false);  
		}

		_oc = FindObjectOfType<OrionCloud>();

		LoadProducts();

		// BindContractUI uses these cached actors to turn a payerId into a display name.
		_actors = FindObjectsOfType<ContactActor>();
		ActivateContracts(false);

		base.InitApp(osReference);
	}

	/// <summary>
	/// With a custom callback pending, it hands the reward to that callback and credits nothing.
	/// Otherwise it credits a flat 100 coins and ignores the amount the ad service passes.
	/// </summary>
	private void AdsOnOnReward(int amount)
	{
		if (_onCustomRewardAd != null)
		{
			_onCustomRewardAd.Invoke(true);
		}
		else
		{
			ReceiveByteCoins(100, "GIFT", "Rewarded");
		}
	}

	public bool HasRewardedVideo() { return AdSettings.SupportsRewardedAd() && LordaRel.CxApi.Ads.HasRewardedVideo(); }
	/// <summary>
	/// Stores the callback for AdsOnOnReward before showing the ad. Passing nothing clears any
	/// earlier callback.
	/// </summary>
	public void ShowRewardedVideo(System.Action<bool> OnCustomReward = null)
	{
		_onCustomRewardAd = OnCustomReward;
		LordaRel.CxApi.Ads.ShowRewardedVideo();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		txtBytecoins.text = FormatUtil.FormatNumber(_byteCoins);

		// Polls on each update until the cloud product list arrives, then fills the shop once.
		if (!_productInitDone && _oc && _oc.products != null)
		{
			PopulateProducts();
		}

		// The ad button is refreshed only while this app is in front.
		if (os.IsCurrentApp(appid))
		{
			if (AdSettings.SupportsRewardedAd())
			{
				buttonRewardedAd.gameObject.SetActive(LordaRel.CxApi.Ads.CanShowRewardedVideo());
			}
			else
			{
				buttonRewardedAd.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// One point for a balance notification and one for a contract notification, giving 0, 1 or 2.
	/// </summary>
	public override int BadgeCountState()
	{
		if (_notified)
		{
			if (_notifiedContract) return 2;
			return 1;
		}
		if (_notifiedContract)
		{
			return 1;
		}
		return 0;
	}

	public override IEnumerator OnOpen(string deeplink)
	{
		_notified = false;
		_notifiedContract = false;

		LordaRel.CxApi.Ads.CacheRewardedVideo();

		CheckGift();

		LoadProducts();

		ActivateContracts(false);

		// A deeplink of "shop", in any letter case, opens straight into the shop. Anything else,
		// including empty or null, shows the wallet.
		bool forceShop = !string.IsNullOrEmpty(deeplink) && deeplink.ToLower() == "shop";
		ActivateShop(forceShop);

		PopulateContracts();

		return base.OnOpen(deeplink);
	}

	/// <summary>
	/// Keeps the app from closing mid-purchase by yielding at each frame end until the purchase
	/// callback clears _processingPayment.
	/// </summary>
	public override IEnumerator OnClose()
	{
		ActivateContracts(false);

		while (_processingPayment)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	public override SmartphoneOS.NATIVE_NOTIFICATION_INFO NativeNotificationInfo()
	{
		SmartphoneOS.NATIVE_NOTIFICATION_INFO info = base.NativeNotificationInfo();
		info.icon = Assets.SimpleAndroidNotifications.Enums.NotificationIcon.Coin;
		info.message = "Bytecoin balance change";
		return info;
	}

	public override SmartphoneOS.APP_SYNC_DATA OnExportData()
	{
		// _data is created lazily from the base export and then reused, so its other fields
		// persist between exports.
		if (_data == null)
		{
			_data = base.OnExportData();
		}

		// convert values to string
		_data.jsonData = _state.ExportJson();

		return _data;
	}

	public override void OnShutdown()
	{
		LordaRel.CxApi.Ads.OnReward -= AdsOnOnReward;
		base.OnShutdown();
	}

	public override void OnImportData(SmartphoneOS.APP_SYNC_DATA appdata)
	{
		if (_data == null)
		{
			_data = base.OnExportData();	// cannot call base.OnImportData as it will redirect here again
		}
		// The incoming data is copied into the cached _data, so later exports send it back out
		// with the current state JSON.
		_data.CopyFrom(appdata);

		// import from stored values as string
		if (!string.IsNullOrEmpty(_data.jsonData))
		{
			// PopulateObject writes into the existing _state, so members missing from the JSON
			// keep their current values. With empty JSON the balance is left unchanged.
			_state.ImportJson(_data.jsonData);
			_byteCoins = _state.bc;
		}
	}

	/// <summary>
	/// Shop and wallet panels are mutually exclusive, and the VIP panel is always hidden here. The
	/// donate button appears only when the remote donate link is non-empty.
	/// </summary>
	private void ActivateShop(bool activateShop)
	{
		rootShop.SetActive(activateShop);
		rootWallet.SetActive(!activateShop);
		rootShopPacks.SetActive(activateShop);
		rootShopVIP.SetActive(false);

		buttonDonate.gameObject.SetActive(!string.IsNullOrEmpty(LordaRel.CxApi.Settings.GetVariable("link_donate")));
	}

	/// <summary>
	/// Adds 10000 coins only when the balance is below 10000, and swaps the VIP text to match. For
	/// example, a balance of 9999 becomes 19999.
	/// </summary>
	private void HandleVIPGift()
	{
		if (GetBalance() < 10000)
		{
			rootShopVIP.transform.Find("@@txt-info@@").gameObject.SetActive(false);
			rootShopVIP.transform.Find("@@txt-gift@@").gameObject.SetActive(true);
			ReceiveByteCoins(10000, "GIFT", "");
		}
		else
		{
			rootShopVIP.transform.Find("@@txt-info@@").gameObject.SetActive(true);
			rootShopVIP.transform.Find("@@txt-gift@@").gameObject.SetActive(false);
		}
	}

	private void ActivateContracts(bool activateContracts)
	{
		rootContracts.SetActive(activateContracts);
		butContracts.gameObject.SetActive(!activateContracts);
	}

	public void OnClickDonate()
	{
		Application.OpenURL(LordaRel.CxApi.Settings.GetVariable("link_donate"));
	}

	public void OnClickRewardedAd()
	{
		ShowRewardedVideo();
	}

	/// <summary>
	/// Hides all slots, then fills one slot per contract up to three, so the slot array must hold
	/// at least min(contract count, 3) entries. The count text shows how many are shown: 5
	/// contracts display "3".
	/// </summary>
	private void PopulateContracts()
	{
		for (int i = 0; i < contracts.Length; i++)
		{
			contracts[i].gameObject.SetActive(false);
		}

		int count = 0;
		foreach (string key in _state.contracts.Keys)
		{
			SmartContractInfo sci = _state.contracts[key];
			BindContractUI(sci, contracts[count]);
			contracts[count].gameObject.SetActive(true);

			count++;

			if (count >= 3) break;
		}

		txtContractCount.text = "" + count;
	}

	/// <summary>
	/// A contract with no payer or a non-positive amount is never paid. Otherwise it counts as paid
	/// once amountPaid reaches amount.
	/// </summary>
	private bool IsPaid(SmartContractInfo sci)
	{
		if (string.IsNullOrEmpty(sci.payerId)) return false;
		if (sci.amount <= 0) return false;
		if (sci.amountPaid >= sci.amount) return true;
		return false;
	}

	/// <summary>
	/// Paid takes precedence over the active flag, and an unpaid contract shows as active or
	/// cancelled according to sci.active. description must be non-null because it is upper-cased.
	/// </summary>
	private void BindContractUI(SmartContractInfo sci, Transform ui)
	{
		Transform tfActive = ui.Find("@@bg-active@@");
		Transform tfPaid = ui.Find("@@bg-paid@@");
		Transform tfCancelled = ui.Find("@@bg-cancelled@@");

		tfPaid.gameObject.SetActive(IsPaid(sci));
		tfActive.gameObject.SetActive(tfPaid.gameObject.activeSelf == false && sci.active == true);
		tfCancelled.gameObject.SetActive(tfPaid.gameObject.activeSelf == false && sci.active == false);

		Text txtStatus = ui.Find("@@status@@").GetComponent<Text>();
		txtStatus.text = tfPaid.gameObject.activeSelf ? "PAID" : "ACTIVE";
		if (tfCancelled.gameObject.activeSelf) txtStatus.text = "CANCELLED";

		Text txtDescription = ui.Find("@@description@@").GetComponent<Text>();
		txtDescription.text = sci.description.ToUpper();

		string contract = sci.description;
		// A trailing dot is dropped so the sentence can be continued.
		if (contract.EndsWith(".")) contract = contract.Substring(0, contract.Length - 1);

		if (string.IsNullOrEmpty(sci.payerId))
		{
			contract += " currently has NO buyer.";
		}
		else
		{
			contract += ", buyer is <b>";
			// Actors are matched by GameObject name, ignoring case. If none matches, the buyer
			// part is left empty.
			foreach (ContactActor ca in _actors)
			{
				if (ca.gameObject.name.ToLower() == sci.payerId.ToLower())
				{
					contract += ca.name;
					break;
				}
			}
			contract += "</b>.";
		}

		if (sci.amount > 0)
		{
			contract += " The total contract amount is <b>" + FormatUtil.FormatNumber(sci.amount) + "</b>";
			if (sci.amountPaid > 0)
			{
				contract += " of which is paid <b>" + FormatUtil.FormatNumber(sci.amountPaid) + "</b>.";
			}
			else
			{
				contract += ".";
			}
		}

		// A share of 1 or more adds no share sentence. For share 0.25 and amount 1000, the
		// percentage (25 + 0.5) truncates to 25 and the payable amount (250 + 0.5) to 250.
		if (sci.share < 1)
		{
			int percentage = (int)((sci.share * 100f) + 0.5f);
			contract += " The amount payable to you is <b>" + percentage + "%</b>";
			if (sci.amount > 0)
			{
				int share = (int)((sci.amount * sci.share) + 0.5f);
				contract += " <b>(" + FormatUtil.FormatNumber(share) + ")</b>.";
			}
			else
			{
				contract += " of the contract value.";
			}
		}

		Text txtContract = ui.Find("@@contract@@").GetComponent<Text>();
		txtContract.text = contract;
	}

	/// <summary>
	/// Prevents overlapping gift lookups. Every success and failure path resets it, so the next
	/// open can check again.
	/// </summary>
	private bool _checkGift = false;
	private void CheckGift()
	{
		if (!_checkGift && _oc)
		{
			_checkGift = true;
			_oc.GetUserAttributes(
				delegate(Dictionary<string, string> attributes)
				{
					if (attributes.ContainsKey("gift-bytecoins"))
					{
						int gift = 0;

						// handle legacy value (just a raw integer)
						if (int.TryParse(attributes["gift-bytecoins"], out gift))
						{
							// The attribute is cleared before any coins are credited, and coins
							// are credited only if that clear succeeds. A value that fails to
							// parse is left in place and never credited.
							_oc.UpdateUserAttribute("gift-bytecoins", "",
								delegate()
								{
									if (gift > 0)
									{
										ReceiveByteCoins(gift, "GIFT", "");
									}
									_checkGift = false;
								},
								delegate(CloudResult error)
								{
									_checkGift = false;
								});
						}
						else
						{
							_checkGift = false;
						}
					}
					else
					{
						_checkGift = false;
					}
				},
				delegate(CloudResult error)
				{
					_checkGift = false;
				});
		}
	}

	public void OnClickCloseShop()
	{
		ActivateShop(false);
	}

	/// <summary>
	/// Credits 10000 coins without a store purchase and returns to the wallet view.
	/// </summary>
	public void OnClickTestTopUp()
	{
		ReceiveByteCoins(10000, "buy", "wallet purchase");
		ActivateShop(false);
	}

	public int GetBalance()
	{
		return _byteCoins;
	}

	/// <summary>
	/// Builds the analytics event suffix in lower case with spaces, hyphens, underscores and dots
	/// removed; for example, "Some-One_2.x" becomes "someone2x".
	/// </summary>
	private string FormatSenderReceiver(string sr)
	{
		return sr.ToLower().Replace(" ", "").Replace("-", "").Replace("_", "").Replace(".", "");
	}

	/// <summary>
	/// Each product child is matched to a loaded product by its GameObject name, and unmatched
	/// children stay hidden.
	/// </summary>
	private void PopulateProducts()
	{
		if (_oc && _oc.products != null)
		{
			for (int i = 0; i < rootProducts.childCount; i++)
			{
				CloudIapProduct product = _oc.GetLoadedProduct(rootProducts.GetChild(i).gameObject.name);
				if (product != null)
				{
					ProductToUI(product, rootProducts.GetChild(i));
				}
				else
				{
					rootProducts.GetChild(i).gameObject.SetActive(false);
				}
			}

			_productInitDone = true;
		}
	}

	/// <summary>
	/// Requests products only when none are loaded or loading and the shop has not been filled yet.
	/// OnUpdate picks up the result.
	/// </summary>
	private void LoadProducts()
	{
		if (!_productInitDone && _oc && _oc.products == null && !_oc.IsLoadingProducts())
		{
			_oc.LoadProducts(null, null);
		}
	}

	private void ProductToUI(CloudIapProduct p, Transform itemUI)
	{
		// The price label is optional, and the item is shown either way.
		Transform tfPrice = itemUI.Find("@@price");
		if (tfPrice)
		{
			tfPrice.GetComponent<Text>().text = p.displayPrice;
		}
		itemUI.gameObject.SetActive(true);
	}

	public void OnClickContracts()
	{
		ActivateContracts(true);
	}

	public void OnClickContractsClose()
	{
		ActivateContracts(false);
	}

	/// <summary>
	/// The product is looked up by the iap GameObject's name. Both success and failure clear the
	/// overlay and _processingPayment.
	/// </summary>
	public void OnClickPurchaseIAP(GameObject iap)
	{
		if (_processingPayment) return;

		OrionCloud oc = FindObjectOfType<OrionCloud>();

		if (oc)
		{
			_processingPayment = true;
			rootProcessingPayment.SetActive(true);

			CloudIapProduct product = oc.GetLoadedProduct(iap.name);
			oc.PurchaseProduct(product,
				delegate(CloudIapProduct p)
				{
					_processingPayment = false;
					rootProcessingPayment.SetActive(false);

					// The coin amount comes from GetBytecoinsPayment on the product id, not from
					// the store price. The notification flag is false, but ReceiveByteCoins still
					// notifies for sender "IAP" while the app is in front.
					ReceiveByteCoins(GetBytecoinsPayment(p.productId), "IAP", p.title, false);
					ActivateShop(false);
					
					Kochava.Tracker.SendEvent(new Kochava.Event(Kochava.EventType.Purchase) { name = p.productId, price = (double)product.price, currency = product.currency });
					// Makes the next SpendByteCoins emit bc_spend_after_iap.
					_paymentJustMade = true;
				},
				delegate(CloudResult error)
				{
					_processingPayment = false;
					rootProcessingPayment.SetActive(false);
				});
		}
	}

	/// <summary>
	/// The first match wins, so an id containing "10" gets 15000 even if it contains other digits;
	/// for example, "pack_100" gives 15000. No match gives 0.
	/// </summary>
	private int GetBytecoinsPayment(string id)
	{
		if (id.Contains("10")) return 15000;
		if (id.Contains("20")) return 40000;
		if (id.Contains("30")) return 100000;
		if (id.Contains("40")) return 204000;
		if (id.Contains("50")) return 520000;
		if (id.Contains("60")) return 1100000;
		return 0;
	}

	/// <summary>
	/// Reusing an id keeps that contract's amountPaid and active flag and overwrites the rest. A
	/// new contract starts active with nothing paid.
	/// </summary>
	public void CreateSmartContract(string contractId, string payer, string payee, string description, int amount, float share = 1f)
	{
		SmartContractInfo sci;
		if (_state.contracts.ContainsKey(contractId))
		{
			sci = _state.contracts[contractId];
			os.SendNotification(appid, "Smart contract updated in your Wallet.", true, 10);
			_notifiedContract = true;
		}
		else
		{
			sci = new SmartContractInfo();
			sci.active = true;
			_state.contracts.Add(contractId, sci);
			os.SendNotification(appid, "A new smart contract is added to your Wallet.", true, 10);
			_notifiedContract = true;
		}

		sci.share = share;
		sci.amount = amount;
		sci.payerId = payer;
		sci.payeeId = payee;
		sci.description = description;

		NotifyDataChange(_data);
	}

	/// <summary>
	/// Overload with the player as payee.
	/// </summary>
	public void CreateSmartContract(string contractId, string payer, string description, int amount, float share = 1f)
	{
		CreateSmartContract(contractId, payer, "@me", description, amount, share);
	}

	/// <summary>
	/// Unknown ids are ignored. Only amount changes while amountPaid and active stay, so lowering
	/// the amount can make IsPaid true without any payment.
	/// </summary>
	public void AdjustSmartContract(string contractId, int amount, bool amountIsRelative = false)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			SmartContractInfo sci = _state.contracts[contractId];
			if (amountIsRelative)
			{
				sci.amount += amount;
			}
			else
			{
				sci.amount = amount;
			}

			os.SendNotification(appid, "Smart contract updated in your Wallet.", true, 10);
			_notifiedContract = true;

			NotifyDataChange(_data);
		}
	}

	/// <summary>
	/// Unknown ids are ignored. Relative mode adds to the share, and the result is not limited to
	/// any range.
	/// </summary>
	public void AdjustSmartContractShare(string contractId, float share, bool shareIsRelative = false)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			SmartContractInfo sci = _state.contracts[contractId];
			if (shareIsRelative)
			{
				sci.share += share;
			}
			else
			{
				sci.share = share;
			}

			os.SendNotification(appid, "Smart contract updated in your Wallet.", true, 10);
			_notifiedContract = true;

			NotifyDataChange(_data);	
		}
	}

	/// <summary>
	/// When the player pays, the balance check runs before anything changes, so a short balance
	/// leaves the contract untouched. Rounding differs by direction: for payment 1002 at share
	/// 0.25, the player spends 250 (truncated) but receives 251 (250.5 + 0.5, truncated).
	/// </summary>
	public void ProcessSmartContractPayment(string contractId, int payment, bool deactivateIfCompleted = true)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			SmartContractInfo sci = _state.contracts[contractId];
			if (sci.payerId == "@me" && (int)(payment * sci.share) > _byteCoins)
			{
				// SpendByteCoins would refuse the share, so the contract stays unpaid.
				return;
			}

			sci.amountPaid += payment;
			// The contract goes inactive only when it is complete and deactivateIfCompleted is
			// set. Payments beyond the amount are not limited.
			if (sci.amountPaid >= sci.amount)
			{
				if (deactivateIfCompleted)
				{
					sci.active = false;
				}
			}

			if (sci.payerId == "@me")
			{
				float amount = payment * sci.share;
				SpendByteCoins((int)amount, sci.payeeId, sci.description);
			}
			else
			{
				float amount = payment * sci.share + .5f;
				string overrideNoti = "";

				// Below a full share, the notification spells out the percentage and the resulting
				// amount.
				if (sci.share < 1)
				{
					overrideNoti = "Smart contract payment\n" + (int)((sci.share * 100f) + 0.5f) + "% of " + FormatUtil.FormatNumber(payment) + " = <b>" + FormatUtil.FormatNumber((int)amount) + "</b>";
				}

				ReceiveByteCoins((int)amount, sci.payerId, sci.description, true, overrideNoti);
			}

			NotifyDataChange(_data);
		}
	}

	/// <summary>
	/// Pays any remainder through ProcessSmartContractPayment, which deactivates the contract on
	/// completion. If the player's balance is short, that payment is skipped, yet delete still
	/// removes the contract. With nothing remaining, it only marks the contract inactive.
	/// </summary>
	public void CompleteSmartContract(string contractId, bool delete)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			SmartContractInfo sci = _state.contracts[contractId];
			int remaining = sci.amount - sci.amountPaid;
			if (remaining > 0)
			{
				ProcessSmartContractPayment(contractId, remaining);

				if (delete)
				{
					DeleteSmartContract(contractId);
				}
			}
			else
			{
				sci.active = false;

				if (delete)
				{
					DeleteSmartContract(contractId);
				}

				NotifyDataChange(_data);
			}
		}
	}

	public void DeleteSmartContract(string contractId)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			_state.contracts.Remove(contractId);
			NotifyDataChange(_data);	
		}
	}

	public void DeactivateSmartContract(string contractId)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			SmartContractInfo sci = _state.contracts[contractId];
			sci.active = false;

			os.SendNotification(appid, "Smart contract updated in your Wallet.", true, 10);
			_notifiedContract = true;

			NotifyDataChange(_data);
		}
	}

	public bool IsSmartContractPaid(string contractId)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			SmartContractInfo sci = _state.contracts[contractId];
			return IsPaid(sci);
		}
		return false;
	}

	/// <summary>
	/// Returns paid over total as a fraction, so 250 of 1000 gives 0.25. An unknown id gives 0, and
	/// a zero amount gives infinity or NaN from float division.
	/// </summary>
	public float GetSmartContractPercentagePaid(string contractId)
	{
		if (_state.contracts.ContainsKey(contractId))
		{
			SmartContractInfo sci = _state.contracts[contractId];
			float amountPaid = sci.amountPaid;
			float amount = sci.amount;
			return amountPaid / amount;
		}
		return 0f;
	}

	private Dictionary<string, SmartContractInfo> GetSmartContracts()
	{
		return _state.contracts;
	}

	/// <summary>
	/// Adds the amount with no check on its sign and updates r. The notification waits for
	/// WaitForAppSwitch: in front, only GIFT or IAP receipts notify, and because &amp;&amp; binds
	/// before ||, IAP ignores the notification flag. In the background, any receipt with
	/// notification set posts overrideNoti or the default text and raises the badge.
	/// </summary>
	public void ReceiveByteCoins(int amount, string sender, string description, bool notification = true, string overrideNoti = null)
	{
		_byteCoins += amount;
		_state.bc = _byteCoins;
		_state.r += amount;

		Dictionary<string, object> custAttrib = new Dictionary<string, object>();
		custAttrib.Add("amount", amount);
		LordaRel.CxApi.Analytics.TrackEvent("bc_balance_" + FormatSenderReceiver(sender), custAttrib);

		Dictionary<string, object> trackAttrib = new Dictionary<string, object>();
		trackAttrib.Add("sender", sender);
		LordaRel.CxApi.Analytics.TrackEvent("bc_receive", trackAttrib);

		LordaRel.CxApi.Analytics.TrackUserProperty("bytecoins", _byteCoins + "");

		os.WaitForAppSwitch(
			delegate
			{
				if (os.IsCurrentApp(appid))
				{
					if (notification && sender == "GIFT" || sender == "IAP")
					{
						string receiveMsg = "You received " + FormatUtil.FormatNumber(amount) + " Bytecoins.";
						os.SendNotification(appid, receiveMsg, true, 10);
					}
				}
				else
				{
					if (notification)
					{
						string receiveMsg = string.IsNullOrEmpty(overrideNoti) ? "You received " + FormatUtil.FormatNumber(amount) + " Bytecoins." : overrideNoti;
						os.SendNotification(appid, receiveMsg, true, 10);
						_notified = true;
					}
				}
			});

		NotifyDataChange(_data);
	}

	/// <summary>
	/// When the amount exceeds the balance, it reports false and changes nothing. Otherwise it
	/// deducts the amount, updates s, tracks analytics, saves, then reports true.
	/// </summary>
	public void SpendByteCoins(int amount, string receiver, string description, System.Action<bool> completed = null)
	{
		if (amount > _byteCoins)
		{
			if (completed != null) completed(false);
			return;
		}
		_byteCoins -= amount;
		_state.bc = _byteCoins;
		_state.s += amount;

		if (_paymentJustMade)
		{
			_paymentJustMade = false;

			Dictionary<string, object> attrib = new Dictionary<string, object>();
			attrib.Add("receiver", receiver);
			attrib.Add("amount", -amount);
			LordaRel.CxApi.Analytics.TrackEvent("bc_spend_after_iap", attrib);
		}

		Dictionary<string, object> custAttrib = new Dictionary<string, object>();
		custAttrib.Add("amount", -amount);
		LordaRel.CxApi.Analytics.TrackEvent("bc_balance_" + FormatSenderReceiver(receiver), custAttrib);

		Dictionary<string, object> trackAttrib = new Dictionary<string, object>();
		trackAttrib.Add("receiver", receiver);
		LordaRel.CxApi.Analytics.TrackEvent("bc_spend", trackAttrib);

		LordaRel.CxApi.Analytics.TrackUserProperty("bytecoins", _byteCoins + "");

		NotifyDataChange(_data);

		if (completed != null) completed(true);
	}
}
