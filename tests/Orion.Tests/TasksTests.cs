using NodeCanvas.Framework;
using NodeCanvas.Tasks.Conditions;
using ParadoxNotion;
using UnityEngine;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// Jobs 19 and 20: the ORION tasks' failing branches (the chapters run their other branches),
	/// and the blackboards saved with the story flow.
	/// </summary>
	public class TasksTests : PhoneTest
	{
		[Fact]
		public void TasksFailWithoutWhatTheyActOn()
		{
			GameObject chapter = new GameObject("Chapter");
			GameObject stranger = new GameObject("Stranger");
			Task[] tasks =
			{
				new DeleteContract { contractId = "loan" },
				new DeactivateContract { contractId = "loan" },
				new SetContract { contractId = "loan", payer = "Mia", amount = 100 },
				new AdjustContractAmount { contractId = "loan", amount = 50 },
				new AdjustContractShare { contractId = "loan", share = 0.5f },
				new ContractPayment { contractId = "loan", amount = 10 },
				new RealtimeWait { waitTime = 1 },
				new SetNextChapter { nextChapter = chapter },
				new ContactRelationship { contactActor = stranger, adjust = 1f },
			};
			foreach (Task task in tasks) Assert.Equal(Status.Failure, Run(task, chapter));

			Assert.Equal(Status.Running, Run(new CheckBytecoins { checkType = CompareMethod.GreaterOrEqualTo, value = 0 }, chapter));
			Assert.Equal(Status.Running, Run(new CheckRelationship { contactActor = stranger, checkType = CompareMethod.LessThan, value = 1f }, chapter));
		}

		[Fact]
		public void WalletTasksEndAsTheWalletAnswers()
		{
			Unlock();
			Host.Find("GameFlow").SetActive(false);
			GameObject mia = Host.Find("GameFlow/Actors/Mia");

			Assert.Equal(Status.Failure, Run(new SendBytecoins { senderContact = mia, amount = 50 }, mia));
			Assert.Equal(Status.Success, Run(new ReceiveBytecoins { amount = 80 }, mia));
			Assert.Equal(Status.Success, Run(new SendBytecoins { senderContact = mia, amount = 50 }, mia));
			Assert.Equal(30, WalletApp.instance.GetBalance());
			Assert.Equal(Status.Success, Run(new CheckBytecoins { checkType = CompareMethod.EqualTo, value = 30 }, mia));
			Assert.Equal(Status.Running, Run(new CheckBytecoins { checkType = CompareMethod.GreaterThan, value = 30 }, mia));

			// a contract needs a payer other than its payee
			Assert.Equal(Status.Failure, Run(new SetContract { contractId = "loan", payer = "@me", amount = 100 }, mia));
			Assert.Equal(Status.Success, Run(new SetContract { contractId = "loan", payer = "Mia", amount = 100 }, mia));
		}

		[Fact]
		public void BlackboardsSurviveASaveAndRestart()
		{
			Unlock();
			Blackboard chapter = Host.Find("GameFlow/Chapters/Chapter1").GetComponent<Blackboard>();
			chapter.variables["contact"].value = Host.Find("GameFlow/Actors/Viktor");
			chapter.variables["bytecoins"].value = 42;
			chapter.variables["share"].value = 0.25f;
			Host.Find("GameFlow").GetComponent<GameFlowManager>().globalVariables.variables["ending"].value = "closed";
			Host.Pause();

			Reboot();
			chapter = Host.Find("GameFlow/Chapters/Chapter1").GetComponent<Blackboard>();
			Assert.Same(Host.Find("GameFlow/Actors/Viktor"), chapter.variables["contact"].value);
			Assert.Equal<object>(42, chapter.variables["bytecoins"].value);
			Assert.Equal<object>(0.25f, chapter.variables["share"].value);
			Assert.Equal("closed", Host.Find("GameFlow").GetComponent<GameFlowManager>().globalVariables.variables["ending"].value);
		}

		/// <summary>
		/// Starts the task on the owner's agent and runs its first frame.
		/// </summary>
		static Status Run(Task task, GameObject owner)
		{
			task.Reset(owner.transform);
			return task.Tick();
		}
	}
}
