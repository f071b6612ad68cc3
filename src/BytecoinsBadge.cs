/*
 * Shows the wallet balance and sends spending, receiving and top-ups to WalletApp. When
 * outOfFundsMessageOnZero is set, Update shows the out-of-funds highlight once the balance drops
 * to zero or below and clears it once the balance is positive again. Spend checks the balance
 * first. If funds are short, it can show the highlight and reports false through the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BytecoinsBadge : MonoBehaviour
{
	/// <summary>
	/// Reads 0 when no wallet was found, which also counts as being out of funds.
	/// </summary>
	public int balance {
		get {
			if (_wallet)
			{
				return _wallet.GetBalance();
			}
			return 0;
		}
	}

	[Header("Preferences")]
	public bool outOfFundsMessageOnFail = true;
	public bool outOfFundsMessageOnZero = true;
	public bool notificationOnReceive = false;

	[Header("Implementation references")]
	public Text txtAmount;
	public Button butShop;
	public GameObject rootMessage;
	private bool _zeroHighlightDone = false;

	private SmartphoneOS os;
	private WalletApp _wallet;

	void OnEnable()
	{
		os = SmartphoneOS.instance;
		_wallet = WalletApp.instance;
		rootMessage.SetActive(false);
	}

	void Update()
	{
		txtAmount.text = FormatUtil.FormatNumber(this.balance);

		if (outOfFundsMessageOnZero && this.balance <= 0)
		{
			if (!_zeroHighlightDone)
			{
				_zeroHighlightDone = true;
				HighlightOutOfFunds();
			}
		}
		if (_zeroHighlightDone && this.balance > 0)
		{
			_zeroHighlightDone = false;
			ClearHighlightOutOfFunds();
		}

	}

	public bool CanSpend(int amount)
	{
		if (_wallet == null) return false;

		return _wallet.GetBalance() >= amount;
	}

	public void Spend(int amount, string receiver, string description = null, Action<bool> done = null)
	{
		if (CanSpend(amount))
		{
			_wallet.SpendByteCoins(amount, receiver, description, done);
		}
		else
		{
			if (outOfFundsMessageOnFail)
			{
				HighlightOutOfFunds();
			}
			if (done != null){
				done.Invoke(false);
			}
		}
	}

	public void Receive(int amount, string sender, string description = null)
	{
		_wallet.ReceiveByteCoins(amount, sender, description, notificationOnReceive, null);
	}

	public void OpenWalletShop()
	{
		if (_wallet)
		{
			// After any pending app switch, the wallet's shop is activated directly if the wallet
			// is already current; otherwise the wallet opens with the "shop" deeplink.
			os.WaitForAppSwitch(()=> {

				if(os.IsCurrentApp(_wallet.appid)){
					_wallet.SendMessage("ActivateShop", true);
				}
				else
				{
					os.OpenApp(_wallet.appid, "shop", null);
				}
			});
		}
	}

	public void HighlightOutOfFunds()
	{
		if (!rootMessage.activeSelf)
		{
			StartCoroutine(this._HighlightInsufficientFunds());
		}
	}

	public void ClearHighlightOutOfFunds()
	{
		rootMessage.SetActive(false);
		Transform hand = butShop.transform.GetChild(0);
		if (hand)
		{
			hand.GetComponent<Animation>().enabled = false;
		}
	}

    private IEnumerator _HighlightInsufficientFunds()
    {
		rootMessage.GetComponentInChildren<Text>(true).text = (this.balance <= 0 ? "Out of Funds" : "Insufficient Funds");
		rootMessage.SetActive(true);

        Transform hand = butShop.transform.GetChild(0);
        if (hand)
		{
			hand.GetComponent<Animation>().enabled = true;
		}
		
		// Only the message hides after six seconds; the hand animation keeps running until
		// ClearHighlightOutOfFunds.
		yield return new WaitForSeconds(6.0f);

		rootMessage.SetActive(false);
    }

	public void OnClickTopUp()
	{
		this.OpenWalletShop();
	}
}
