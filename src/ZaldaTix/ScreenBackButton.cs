using UnityEngine;
using UnityEngine.UI;

namespace ZaldaTix
{
	/// <summary>
	/// Shows when the current screen is not the home screen. Button allows the user to click the button to go to the previous screen.
	/// </summary>
	[RequireComponent(typeof(Button))]
	[RequireComponent(typeof(CanvasGroup))]
	public class ScreenBackButton : MonoBehaviour
	{
		[SerializeField]
		private float fadeDuration = 0.5f;

		private Button Button
		{
			// Looked up on every access rather than cached.
			get{ return gameObject.GetComponent<Button>(); }
		}

		private CanvasGroup CanvasGroup
		{
			get{ return gameObject.GetComponent<CanvasGroup>(); }
		}

		private void Start()
		{
			Button.onClick.AddListener(OnButtonClicked);
			// Starts invisible and fades in only when a switch leaves the home screen.
			CanvasGroup.alpha = 0f;

			SingletonComponent<ScreenManager>.Instance.OnSwitchingScreens += OnSwitchingScreens;
		}

		private void OnButtonClicked()
		{
			SingletonComponent<ScreenManager>.Instance.Back();
		}

		private void OnSwitchingScreens(string fromScreenId, string toScreenId)
		{
			// Only switches into or out of the home screen change visibility. Moving between other
			// screens keeps the current state.
			if(toScreenId == SingletonComponent<ScreenManager>.Instance.HomeScreenId)
			{
				// Fade out
				PlayAnimation(UIAnimation.Alpha(gameObject, 1f, 0f, fadeDuration));
				Button.interactable = false;
			}
			else if(fromScreenId == SingletonComponent<ScreenManager>.Instance.HomeScreenId)
			{
				// Fade in
				PlayAnimation(UIAnimation.Alpha(gameObject, 0f, 1f, fadeDuration));
				Button.interactable = true;
			}
		}

		private void PlayAnimation(UIAnimation anim)
		{
			anim.style = UIAnimation.Style.EaseOut;
			anim.startOnFirstFrame = true;

			anim.Play();
		}
	}
}
