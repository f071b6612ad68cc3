namespace LordaRel
{

	/// <summary>
	/// An example Play service provider that doesn't do anything.
	/// </summary>
	public class EmptyPlayServiceProvider : IPlayService
    {
		Play _play;

        public event System.Action<bool> OnSignIn;
        public event System.Action<bool> OnPostScore;
        public event System.Action<bool> OnUnlockAchievement;

		/// <summary>
		/// Stores the Play object this provider belongs to.
		/// </summary>
		/// <param name="playObject">The Play MonoBehaviour object.</param>
		public void Initialize(Play playObject)
        {
			_play = playObject;
        }

        public void SignIn()
        {
            // The null check lets sign-in be called with no listeners; subscribers always receive
            // false, never success.
            if (OnSignIn != null)
            {
                OnSignIn(false);
            }
        }

        /// <summary>
        /// Always false, so callers gating on sign-in never reach the score or achievement paths
        /// through this provider.
        /// </summary>
        public bool IsSignedIn()
        {
            return false;
        }

        /// <summary>
        /// Does nothing, so callers get no UI and no callback.
        /// </summary>
        public void ShowLeaderboadUI(string leaderboard)
        {

        }

        public void ShowLeaderboadsUI()
        {

        }

        public void PostScore(string leaderboard, long score)
        {
            // The score is discarded; listeners only ever hear failure.
            if (OnPostScore != null)
            {
                OnPostScore(false);
            }
        }

        public void UnlockAchievement(string achievement)
        {
            if (OnUnlockAchievement != null)
            {
                OnUnlockAchievement(false);
            }
        }

        public void ShowAchievementsUI()
        {

        }
    }
}
