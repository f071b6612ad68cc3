// Stands in for the word-game package's ScreenManager: the screens are its children, named by their
// ids, and one shows at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldaTix
{
	public class ScreenManager : SingletonComponent<ScreenManager>
	{
		public string homeScreenId;

		public event Action<string, string> OnSwitchingScreens;

		private List<string> _backStack = new List<string>();
		private string _currentScreenId;

		public string HomeScreenId
		{
			get { return homeScreenId; }
		}

		private void Start()
		{
			SetVisible(homeScreenId);
		}

		public void Show(string screenId)
		{
			if (screenId != _currentScreenId)
			{
				_backStack.Add(_currentScreenId);
				SetVisible(screenId);
			}
		}

		/// <summary>
		/// Returns to the screen shown before the current one; nothing happens on the first screen.
		/// </summary>
		public void Back()
		{
			if (_backStack.Count > 0)
			{
				string screenId = _backStack[_backStack.Count - 1];
				_backStack.RemoveAt(_backStack.Count - 1);
				SetVisible(screenId);
			}
		}

		private void SetVisible(string screenId)
		{
			string fromScreenId = _currentScreenId;
			_currentScreenId = screenId;

			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject screen = transform.GetChild(i).gameObject;
				screen.SetActive(screen.name == screenId);
			}

			if (fromScreenId != null && OnSwitchingScreens != null)
			{
				OnSwitchingScreens(fromScreenId, screenId);
			}
		}
	}
}
