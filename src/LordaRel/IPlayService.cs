namespace LordaRel
{
	/// <summary>
	/// A game service provider (sign-in, leaderboards, achievements) the Play object hands on to.
	/// </summary>
	public interface IPlayService
	{
		event System.Action<bool> OnSignIn;
		event System.Action<bool> OnPostScore;
		event System.Action<bool> OnUnlockAchievement;

		void Initialize(Play playObject);
		void SignIn();
		bool IsSignedIn();
		void ShowLeaderboadUI(string leaderboard);
		void ShowLeaderboadsUI();
		void PostScore(string leaderboard, long score);
		void UnlockAchievement(string achievement);
		void ShowAchievementsUI();
	}
}
