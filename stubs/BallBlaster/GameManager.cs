// Stands in for the BallBlaster mini-game: plain, a round starts on Start, each shot scores the
// mining app's shoot power, and the end of the round reports a better score. The upgrades raise
// the shoot power by one and the shoot speed by one step (0.1) and report them to the app.
using UnityEngine;

namespace BallBlaster
{
	public class GameManager : MonoBehaviour
	{
		public bool IsGameStarted { get; private set; }
		public bool IsGameFinished { get; private set; }
		public int Score { get; private set; }

		private void Start()
		{
			IsGameStarted = true;
		}

		public void Shoot()
		{
			if (IsGameStarted && !IsGameFinished)
			{
				Score += BytecoinMiningApp.instance.GetState().p;
			}
		}

		public void UpgradePower()
		{
			BytecoinMiningApp.instance.SetShootPower(BytecoinMiningApp.instance.GetState().p + 1);
		}

		public void UpgradeSpeed()
		{
			BytecoinMiningApp.instance.SetShootSpeed(BytecoinMiningApp.instance.GetState().s + 0.1f);
		}

		public void EndRound()
		{
			if (IsGameStarted && !IsGameFinished)
			{
				IsGameFinished = true;
				if (Score > BytecoinMiningApp.instance.GetState().bs)
				{
					BytecoinMiningApp.instance.SetBestScore(Score);
				}
				BytecoinMiningApp.instance.ShowGameOverOptions();
			}
		}
	}
}
