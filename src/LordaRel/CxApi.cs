using CX.Internal;
using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// The SDK's entry point. It initialises itself on first use: loads CoreSettings from
	/// Resources, records the session kind and creates the Play object. The ad network and
	/// analytics parts live in CxApi.Ads and CxApi.Analytics.
	/// </summary>
	public static partial class CxApi
	{
		const string AppVersionKey = "cx_app_version";

		static CoreSettings _settings;
		static Play _play;
		static bool _initDone;
		static bool _firstSession;
		static bool _updateSession;
		static bool _didShowStartMessage;
		static bool _firebaseReady;

		public static Play Play { get { Init(); return _play; } }

		public static bool firebaseReady { get { Init(); return _firebaseReady; } }

		/// <summary>
		/// Lets the ad part start clean with each initialisation.
		/// </summary>
		static partial void InitAds();

		/// <summary>
		/// Runs once per run of the game: the Play object sits on the SDK's DontDestroyOnLoad
		/// object, which is gone only when every object of the run has ended.
		/// </summary>
		static void Init()
		{
			if (_initDone && _play) return;

			_settings = Resources.Load<CoreSettings>("CoreSettings");
			// The version stored by the previous start tells the session kind; then this one is stored.
			_firstSession = !PlayerPrefs.HasKey(AppVersionKey);
			_updateSession = !_firstSession && PlayerPrefs.GetString(AppVersionKey) != _settings.appVersion;
			PlayerPrefs.SetString(AppVersionKey, _settings.appVersion);
			PlayerPrefs.Save();

			_play = InternalUtil.GetRuntimeBehaviour().gameObject.AddComponent<Play>();
			InitAds();
			_initDone = true;

			string message = Settings.GetVariable("start_message", string.Empty);
			_didShowStartMessage = _firstSession && !string.IsNullOrEmpty(message);
			if (_didShowStartMessage)
			{
				Debug.Log(message);
			}
			// The push service is ready as soon as the SDK is.
			_firebaseReady = true;
		}

		public static bool IsInitDone()
		{
			Init();
			return _initDone;
		}

		public static bool IsFirstSession()
		{
			Init();
			return _firstSession;
		}

		public static bool IsUpdateSession()
		{
			Init();
			return _updateSession;
		}

		public static bool DidShowStartMessage()
		{
			Init();
			return _didShowStartMessage;
		}

		/// <summary>
		/// Lower case, as the online settings' platform attribute is compared.
		/// </summary>
		public static string GetPlatformString()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android: return "android";
				case RuntimePlatform.IPhonePlayer: return "ios";
			}
			return Application.platform.ToString().ToLower();
		}

		public static class Settings
		{
			public static BuildProfile BuildProfile { get { Init(); return _settings.currentBuildProfile; } }

			public static string GetVariable(string name)
			{
				return GetVariable(name, string.Empty);
			}

			public static string GetVariable(string name, string defaultValue)
			{
				Init();
				foreach (var variable in _settings.defaultSharedVariables)
				{
					if (variable.name == name) return variable.value;
				}
				return defaultValue;
			}

			public static bool HasBuildFlag(string name)
			{
				return System.Array.IndexOf(BuildProfile.buildFlags, name) >= 0;
			}

			public static string GetAppVersion()
			{
				Init();
				return _settings.appVersion;
			}
		}
	}
}
