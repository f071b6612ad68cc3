using System.Threading;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using UnityEngine;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The example's two chapters on the phone, with the tasks they run and the blackboards they save.
	/// Flow waits follow the device's clock, so these tests scale them down and sleep a little.
	/// </summary>
	public class StoryFlowTests : PhoneTest
	{
		static GameFlowManager Flow
		{
			get { return Object.FindObjectOfType<GameFlowManager>(); }
		}

		static Blackboard Chapter(int i)
		{
			return Host.Find("GameFlow/Chapters/Chapter" + i).GetComponent<GameFlowChapter>().blackboard;
		}

		[Fact]
		public void BothChaptersRunToTheEndAndTheEndIsKept()
		{
			SetVariable("app_timescale", "0.01");
			Unlock();
			Until(() => Logged("Game Flow Completed"));

			// 1000 from Mia, 500 and 1125 of the mining share, 300 and 100 to Viktor
			Assert.Equal(2225, WalletApp.instance.GetBalance());
			Assert.Equal("Mia\nViktor", Text("OS/Apps/contacts/UI/List"));
			Assert.True(Logged("Chapter Completed (Chapter1)"));
			Assert.True(Logged("Chapter Completed (Chapter2)"));
			Host.Wait(1);
			Open("news");
			Assert.Equal("MINING POOLS REPORT RECORD PAYOUTS", Text("OS/Apps/news/UI/List/Item/Featured/Title"));
			Assert.Equal(3, Host.Find("OS/Apps/news/UI/List").transform.childCount);
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);
			Open("wallet");
			Host.Tap("OS/Apps/wallet/UI/Wallet/Contracts");
			Assert.Equal("CANCELLED", Text("OS/Apps/wallet/UI/Contracts/Contract1/@@status@@"));
			Assert.False(Shown("OS/Apps/wallet/UI/Contracts/Contract2"));
			Host.Tap("OS/AppBar/Home");
			Host.Wait(1);

			// a second start finds the story ended: nothing runs again
			Reboot();
			Assert.False(Host.Find("GameFlow/Chapters/Chapter2").GetComponent<FSMOwner>().graph.isRunning);
			Assert.False(Host.Find("GameFlow/Chapters/Chapter1").GetComponent<FSMOwner>().graph.isRunning);
			Assert.Equal(2225, WalletApp.instance.GetBalance());
			Assert.Equal("You have completed the last chapter. Stay tuned for more.", Text("OS/Notification/Text"));
			Assert.False(Shown("OS/Notification/Goto"));
		}

		[Fact]
		public void FlowWaitsAreScaledPerChapterAndLastAtLeastASecond()
		{
			// the first chapter's own scale wins: its 5 s wait lasts 2 s
			SetVariable("app_timescale", "3");
			SetVariable("app_timescale_0", "0.5");
			Unlock();
			Assert.InRange(Flow.GetRemainingFlowWait(), 1, 2);
			Flow.ActivateFlowWait(1);
			Assert.Equal(1, Flow.GetRemainingFlowWait());
		}

		[Fact]
		public void AWaitResumesAfterARestartAtItsNodeWithTheBlackboard()
		{
			Unlock();
			Assert.True(Flow.GetRemainingFlowWait() > 4);
			Chapter(1).variables["bytecoins"].value = 42;
			Chapter(1).variables["contact"].value = Host.Find("GameFlow/Actors/Viktor");
			Chapter(1).variables["share"].value = 0.25f;
			Flow.globalVariables.variables["ending"].value = "closed";
			Open("contacts");
			Thread.Sleep(1000);

			Reboot();
			Assert.InRange(Flow.GetRemainingFlowWait(), 1, 4);
			Assert.False(Shown("OS/Notification"));
			Assert.Equal("Mia", Text("OS/Apps/contacts/UI/List"));
			Assert.Equal(42, Chapter(1).variables["bytecoins"].value);
			Assert.Same(Host.Find("GameFlow/Actors/Viktor"), Chapter(1).variables["contact"].value);
			Assert.Equal(0.25f, Chapter(1).variables["share"].value);
			Assert.Equal("closed", Flow.globalVariables.variables["ending"].value);
		}
	}
}
