/*
 * NodeCanvas action tasks that let graphs drive the phone apps: moving coins through the wallet,
 * contact relationship and visibility, smart contracts, news releases, waits and chapter routing.
 * Each task finds its target when it executes, through FindObjectOfType or WalletApp.instance.
 * Most of them fail the action when the target is missing. ReleaseNews and RealtimeWait share
 * GameFlowManager's single flow wait and start it only when none is active, so a wait restored by
 * Import continues. The info properties build the labels shown for each task in the graph editor.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

[Category("@ ORION")]
[Description("Receive Bytecoins from contact.")]
public class SendBytecoins : ActionTask {

	[RequiredField]
	public BBParameter<GameObject> senderContact;
	public BBParameter<int> amount;
	public BBParameter<string> transaction;

    protected override string info {
        get { return string.Format("Send {0} Bytecoins", amount.value); }
    }

    /// <summary>
    /// The action stays running until the wallet callback reports whether spending succeeded.
    /// </summary>
    protected override void OnExecute()
	{
		SmartphoneOS os = GameObject.FindObjectOfType<SmartphoneOS>();
		string contactName = string.Empty;

		// look up contact name
		ContactActor contactActor = senderContact.value.GetComponent<ContactActor>();
		if(contactActor) {
			contactName = contactActor.name;
		}

		WalletApp walletApp = os.GetApp("wallet").GetComponent<WalletApp>();
		walletApp.SpendByteCoins(amount.value, contactName, transaction.value, delegate(bool succeeded) {
            EndAction(succeeded);
        });
    }
}

[Category("@ ORION")]
[Description("Receive Bytecoins from contact.")]
public class ReceiveBytecoins : ActionTask<NodeCanvas.DialogueTrees.IDialogueActor> {

    [RequiredField]
    public BBParameter<int> amount;
    public BBParameter<string> transaction;

    protected override string info {
        get { return string.Format("Receive {0} Bytecoins", amount.value); }
    }

    /// <summary>
    /// The dialogue actor's name is the sender. The action ends with success right after the call,
    /// without checking a result.
    /// </summary>
    protected override void OnExecute()
    {
        SmartphoneOS os = GameObject.FindObjectOfType<SmartphoneOS>();
        WalletApp walletApp = os.GetApp("wallet").GetComponent<WalletApp>();
        walletApp.ReceiveByteCoins(amount.value, agent.name, transaction.value, true);
        EndAction(true);
    }
}

[Category("@ ORION")]
[Description("Adjust relationship to the contact.")]
public class ContactRelationship : ActionTask {

	[RequiredField]
	public BBParameter<GameObject> contactActor;
	public BBParameter<float> adjust = 0.0f;

	/// <summary>
	/// Fails when the contact object has no ContactActor component.
	/// </summary>
	protected override void OnExecute()
	{
		SmartphoneOS os = GameObject.FindObjectOfType<SmartphoneOS>();
		ContactActor contact = contactActor.value.GetComponent<ContactActor>();

		if(contact) {
            os.GetApp("contacts").GetComponent<ContactsApp>().AdjustContactRelationship(contact, adjust.value);
			EndAction(true);
		} else {
			EndAction(false);
		}
	}
}

[Category("@ ORION")]
[Description("Set visibility of the contact.")]
public class ContactVisibility : ActionTask<ContactActor> {

	[RequiredField]
	public BBParameter<bool> visible = true;

	public BBParameter<bool> triggerNotification = true;

	/// <summary>
	/// The agent is the contact whose visibility changes.
	/// </summary>
	protected override void OnExecute()
	{
        SmartphoneOS os = GameObject.FindObjectOfType<SmartphoneOS>();
        os.GetApp("contacts").GetComponent<ContactsApp>().SetContactVisibility(agent, visible.value, triggerNotification.value);
		EndAction(true);
	}
}

[Category("@ ORION")]
[Description("Delete contract.")]
public class DeleteContract : ActionTask {

    [RequiredField]
    public BBParameter<string> contractId;

    protected override string info {
        get { return "Delete contract"; }
    }

    protected override void OnExecute()
    {
        // Fails when no wallet instance exists.
        if (WalletApp.instance) {
            WalletApp.instance.DeleteSmartContract(contractId.value);
            EndAction(true);
        } else {
            EndAction(false);
        }
    }
}

[Category("@ ORION")]
[Description("Delete contract.")]
public class DeactivateContract : ActionTask {

    [RequiredField]
    public BBParameter<string> contractId;

    protected override string info {
        get { return "Deactivate contract"; }
    }

    protected override void OnExecute()
    {
        // Fails when no wallet instance exists.
        if (WalletApp.instance) {
            WalletApp.instance.DeactivateSmartContract(contractId.value);
            EndAction(true);
        } else {
            EndAction(false);
        }
    }
}

[Category("@ ORION")]
[Description("Create/Set a smart contract.")]
public class SetContract : ActionTask {

    [RequiredField]
    public BBParameter<string> contractId;
    public BBParameter<string> payer;
    public BBParameter<string> payee = "@me";
    public BBParameter<string> description;
    public BBParameter<int> amount = 0;
    public BBParameter<float> share = 1f;

    protected override string info {
        get { return string.Format("Set Contract {0}", amount.value); }
    }

    protected override void OnExecute()
    {
        // Fails when payer equals payee; for example, payer "@me" against the default payee "@me".
        if(payer.value != payee.value && WalletApp.instance) {
            WalletApp.instance.CreateSmartContract(contractId.value, payer.value, payee.value, description.value, amount.value, share.value);
            EndAction(true);
        } else {
            EndAction(false);
        }
    }
}

[Category("@ ORION")]
[Description("Adjust smart contract amount.")]
public class AdjustContractAmount : ActionTask {

    [RequiredField]
    public BBParameter<string> contractId;
    public BBParameter<int> amount = 0;
    public BBParameter<bool> relative;

    protected override string info {
        get { return string.Format("Adjust Contract {0}", amount.value); }
    }

    protected override void OnExecute()
    {
        // The relative flag is passed through unchanged; the wallet interprets it.
        if (WalletApp.instance) {
            WalletApp.instance.AdjustSmartContract(contractId.value, amount.value, relative.value);
            EndAction(true);
        } else {
            EndAction(false);
        }
    }
}

[Category("@ ORION")]
[Description("Adjust smart contract share.")]
public class AdjustContractShare : ActionTask {

    [RequiredField]
    public BBParameter<string> contractId;
    public BBParameter<float> share = 0f;
    public BBParameter<bool> relative;

    protected override string info {
        get { return string.Format("Adjust Contract Share {0}", share.value); }
    }

    protected override void OnExecute()
    {
        // The relative flag is passed through unchanged; the wallet interprets it.
        if (WalletApp.instance) {
            WalletApp.instance.AdjustSmartContractShare(contractId.value, share.value, relative.value);
            EndAction(true);
        } else {
            EndAction(false);
        }
    }
}

[Category("@ ORION")]
[Description("Process contract payment.")]
public class ContractPayment : ActionTask {

    [RequiredField]
    public BBParameter<string> contractId;
    public BBParameter<int> amount = -1;
    public BBParameter<bool> deleteIfDone = false;

    protected override string info {
        get {
            if (amount.value <= -1) {
                return string.Format("Complete final payment");
            }
            return string.Format("Contract payment {0}", amount.value);
        }
    }

    protected override void OnExecute()
    {
        if (WalletApp.instance) {
            // An amount of -1 or less completes the contract in one step. Otherwise the amount is
            // paid, and the contract is deleted only when deleteIfDone is set and the wallet
            // reports it fully paid.
            if(amount.value <= -1) {
                WalletApp.instance.CompleteSmartContract(contractId.value, deleteIfDone.value);
            } else {
                WalletApp.instance.ProcessSmartContractPayment(contractId.value, amount.value, true);
                if (deleteIfDone.value && WalletApp.instance.IsSmartContractPaid(contractId.value)) {
                    WalletApp.instance.DeleteSmartContract(contractId.value);
                }
            }
            EndAction(true);
        } else {
            EndAction(false);
        }
    }
}

[Category("@ ORION")]
[Description("Release News event.")]
public class ReleaseNews : ActionTask {

    [RequiredField]
    public BBParameter<string> title;
    public BBParameter<string> story;
    public BBParameter<string> featuredScene;
    public BBParameter<string> tag;
    public BBParameter<int> flowWait = 0;

    private GameFlowManager _gf;

    protected override string info {
        get {

            // Titles over 20 characters are cut to 20, and "..." is added.
            string sTitle = title.value;
            if (!string.IsNullOrEmpty(sTitle)) {
                sTitle = ParadoxNotion.StringUtils.CapLength(sTitle, 20);
                if (title.value.Length > 20) {
                    sTitle += "...";
                }
            }

            int iDelayInSec = flowWait.value;
            // While running, the label shows the manager's remaining wait. Without a manager it
            // subtracts the task's elapsed time instead; for example, flowWait 60 with 25 s
            // elapsed shows 35. Negative values show as 0.
            if(isRunning) {
                if (_gf) {
                    iDelayInSec = (int)_gf.GetRemainingFlowWait();
                } else {
                    iDelayInSec -= (int)elapsedTime;
                }

                if (iDelayInSec < 0) {
                    iDelayInSec = 0;
                }
            }


            string sInfo = string.Format("News: {0}", sTitle);
            if (flowWait.value > 0) {
                sInfo = "Wait: " + iDelayInSec + "\n" + sInfo;
            }

            return sInfo;
        }
    }

    void ExecuteReleaseNews()
    {
        SmartphoneOS os = GameObject.FindObjectOfType<SmartphoneOS>();
        os.GetApp("news").GetComponent<NewsApp>().AddNews(title.value, story.value, featuredScene.value, tag.value);

        // Clears the shared wait after release so the next waiting task starts its own.
        if(flowWait.value > 0 && _gf) {
            _gf.ClearFlowWait();
        }

        EndAction(true);
    }

    protected override void OnExecute()
    {
        _gf = GameObject.FindObjectOfType<GameFlowManager>();
        // Without a manager or a positive flowWait, the news is released at once.
        if(_gf && flowWait.value > 0) {

            // start the waiting time
            if(_gf.GetRemainingFlowWait() < 0) {
                _gf.ActivateFlowWait(flowWait.value, "news");
            }

            _gf.WaitFlowWait(delegate {
                ExecuteReleaseNews();
            });

        } else {
            ExecuteReleaseNews();
        }
    }
}

[Category("@ ORION")]
public class RealtimeWait : ActionTask {

    [RequiredField]
    public BBParameter<int> waitTime = 1;

    public CompactStatus finishStatus = CompactStatus.Success;

    private GameFlowManager _gf;

    protected override string info {
        get { return string.Format("Wait Game Flow {0} sec.", waitTime); }
    }

    protected override void OnExecute()
    {
        _gf = GameObject.FindObjectOfType<GameFlowManager>();

        // Starts the shared wait only when none is active; OnUpdate then polls it.
        if (_gf && _gf.GetRemainingFlowWait() < 0) {
            _gf.ActivateFlowWait(waitTime.value);
        }

    }

    protected override void OnUpdate()
    {
        // In fast testing the wait is skipped and the action ends at once.
        if (TestUtil.fastTesting) {
            EndAction(finishStatus == CompactStatus.Success);
            return;
        }

        if (_gf) {
            // Clears the expired wait so the next RealtimeWait starts fresh. finishStatus decides
            // whether the action reports success.
            if (_gf.GetRemainingFlowWait() <= 0) {
                _gf.ClearFlowWait();
                EndAction(finishStatus == CompactStatus.Success);
            }
        } else {
            EndAction(false);
        }
    }
}

[Category("@ ORION")]
[Description("Set the next chapter.")]
public class SetNextChapter : ActionTask {

    [RequiredField]
    public BBParameter<GameObject> nextChapter;

    protected override string info {
        get { return string.Format("Set next chapter {0}", nextChapter.value != null ? nextChapter.value.name : "?"); }
    }

    /// <summary>
    /// Fails when no GameFlowManager exists. Otherwise the current chapter's successor becomes the
    /// given chapter, provided both carry GameFlowChapter.
    /// </summary>
    protected override void OnExecute()
    {
        GameFlowManager flow = GameObject.FindObjectOfType<GameFlowManager>();
        if (flow) {
            flow.OverrideNextChapter(nextChapter.value);
            EndAction(true);
        } else {
            EndAction(false);
        }
    }
}
