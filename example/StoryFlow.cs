using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using NodeCanvas.Tasks.Conditions;
using ParadoxNotion;
using UnityEngine;

/// <summary>
/// The story as code: "GameFlow" with the chapters under GameFlow/Chapters (each an FSMOwner, a
/// GameFlowChapter and its Blackboard) and the contacts Mia and Viktor under GameFlow/Actors. Every
/// ORION task appears in a chapter graph, one node each.
/// </summary>
public static class StoryFlow
{
	public const string NewsScene = "news_stream";

	public static GameFlowManager Build()
	{
		GameObject root = new GameObject("GameFlow");
		GameFlowManager flow = root.AddComponent<GameFlowManager>();
		flow.globalVariables = root.AddComponent<Blackboard>();
		flow.globalVariables.variables["ending"] = new Variable("open");
		flow.rootChapters = Child(root.transform, "Chapters").transform;
		flow.rootActors = Child(root.transform, "Actors").transform;
		GameObject mia = Actor(flow, "Mia");
		GameObject viktor = Actor(flow, "Viktor");

		GameFlowChapter first = Chapter(flow, "Chapter1", "prologue", mia);
		GameFlowChapter second = Chapter(flow, "Chapter2", "debts", viktor);

		// Mia brings the player in: a welcome gift, the first news and a mining share contract.
		Nodes(first,
			new ContactVisibility { overrideAgent = mia, visible = true, triggerNotification = true },
			new RealtimeWait { waitTime = 5 },
			new ReceiveBytecoins { overrideAgent = mia, amount = 1000, transaction = "Welcome gift" },
			new ContactRelationship { contactActor = mia, adjust = 1f },
			new ReleaseNews { title = "Bytecoin reaches a new all-time high", story = "Miners everywhere celebrate as the coin climbs again.", featuredScene = NewsScene, tag = "market", flowWait = 15 },
			new SetContract { contractId = "mia-mining", payer = "Mia", description = "Mining share with Mia", amount = 2000, share = 0.5f },
			new ContractPayment { contractId = "mia-mining", amount = 1000 },
			new AdjustContractShare { contractId = "mia-mining", share = 0.25f, relative = true },
			new AdjustContractAmount { contractId = "mia-mining", amount = 500, relative = true },
			new ContractPayment { contractId = "mia-mining" },
			new CheckBytecoins { checkType = CompareMethod.GreaterOrEqualTo, value = 1000 },
			// names its successor itself (the default would be the same sibling)
			new SetNextChapter { nextChapter = second.gameObject });

		// Viktor lends money and wants it back with interest.
		Nodes(second,
			new ContactVisibility { overrideAgent = viktor, visible = true, triggerNotification = true },
			new CheckRelationship { contactActor = mia, checkType = CompareMethod.GreaterOrEqualTo, value = 1f },
			new SetContract { contractId = "viktor-loan", payer = "@me", payee = "Viktor", description = "Loan from Viktor", amount = 600 },
			new ReleaseNews { title = "Loan sharks circle the crypto market", story = "Private lenders ask for ever higher interest.", tag = "crime", flowWait = 20 },
			new ContractPayment { contractId = "viktor-loan", amount = 300, deleteIfDone = true },
			new SendBytecoins { senderContact = viktor, amount = 100, transaction = "Interest for Viktor" },
			new DeactivateContract { contractId = "viktor-loan" },
			new ContactRelationship { contactActor = viktor, adjust = -1f },
			new DeleteContract { contractId = "mia-mining" },
			new ReleaseNews { title = "Mining pools report record payouts", story = "Small miners share in the boom.", featuredScene = NewsScene, tag = "market" });

		return flow;
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	static GameObject Actor(GameFlowManager flow, string name)
	{
		GameObject go = Child(flow.rootActors, name);
		go.AddComponent<ContactActor>();
		return go;
	}

	/// <summary>
	/// A chapter; its blackboard holds a contact, a number and a share.
	/// </summary>
	static GameFlowChapter Chapter(GameFlowManager flow, string name, string trackingTag, GameObject contact)
	{
		GameObject go = Child(flow.rootChapters, name);
		GameFlowChapter chapter = go.AddComponent<GameFlowChapter>();
		chapter.trackingTag = trackingTag;
		chapter.blackboard = go.AddComponent<Blackboard>();
		chapter.blackboard.variables["contact"] = new Variable(contact);
		chapter.blackboard.variables["bytecoins"] = new Variable(1000);
		chapter.blackboard.variables["share"] = new Variable(0.5f);
		return chapter;
	}

	/// <summary>
	/// The chapter's graph runs one node per task, in order.
	/// </summary>
	static void Nodes(GameFlowChapter chapter, params Task[] tasks)
	{
		List<Node> nodes = new List<Node>();
		foreach (Task task in tasks) nodes.Add(new Node(task));
		chapter.gameObject.AddComponent<FSMOwner>().graph = new Graph { allNodes = nodes };
	}
}
