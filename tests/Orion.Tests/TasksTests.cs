/*
 * Runs ORION's NodeCanvas tasks outside the chapters to reach their failing and still-running
 * branches. Run resets a task onto an owner's transform and ticks it once, so each assertion sees
 * the status of the first frame only. The first test never unlocks the phone. The second unlocks
 * it but switches the game flow off, so only the tested tasks touch the wallet.
 */
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Conditions;
using ParadoxNotion;
using UnityEngine;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The ORION tasks' failing branches (the chapters run their other branches).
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
			// Given only bare new objects as owner and targets, each of these action tasks ends in
			// Failure on its first frame.
			foreach (Task task in tasks) Assert.Equal(Status.Failure, Run(task, chapter));

			// Condition tasks whose check does not hold report Running instead of Failure, even
			// here without an unlocked phone.
			Assert.Equal(Status.Running, Run(new CheckBytecoins { checkType = CompareMethod.GreaterOrEqualTo, value = 0 }, chapter));
			Assert.Equal(Status.Running, Run(new CheckRelationship { contactActor = stranger, checkType = CompareMethod.LessThan, value = 1f }, chapter));
		}

		[Fact]
		public void WalletTasksEndAsTheWalletAnswers()
		{
			Unlock();
			Host.Find("GameFlow").SetActive(false);
			GameObject mia = Host.Find("GameFlow/Actors/Mia");

			// Sending 50 from an empty wallet fails. After receiving 80 it succeeds, leaving 30,
			// which equals 30 but is not greater than 30.
			Assert.Equal(Status.Failure, Run(new SendBytecoins { senderContact = mia, amount = 50 }, mia));
			Assert.Equal(Status.Success, Run(new ReceiveBytecoins { amount = 80 }, mia));
			Assert.Equal(Status.Success, Run(new SendBytecoins { senderContact = mia, amount = 50 }, mia));
			Assert.Equal(30, WalletApp.instance.GetBalance());
			Assert.Equal(Status.Success, Run(new CheckBytecoins { checkType = CompareMethod.EqualTo, value = 30 }, mia));
			Assert.Equal(Status.Running, Run(new CheckBytecoins { checkType = CompareMethod.GreaterThan, value = 30 }, mia));

			// a contract needs a payer other than its payee
			Assert.Equal(Status.Failure, Run(new SetContract { contractId = "loan", payer = "@me", amount = 100 }, mia));
			// With a named contact as payer, the same contract is accepted.
			Assert.Equal(Status.Success, Run(new SetContract { contractId = "loan", payer = "Mia", amount = 100 }, mia));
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
