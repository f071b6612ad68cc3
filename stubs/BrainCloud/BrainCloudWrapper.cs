// Stand-in for the brainCloud client library (BrainCloudWrapper, BrainCloudClient and the
// authentication service): a plain stand-in for the game's server. Requests go to the in-memory
// server in BrainCloudServer.cs and are answered on the wrapper's next Update, successes as
// {"data":...,"status":200}, failures through FailureCallback with a reason code.
// The stored profile and anonymous ids are kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BrainCloud
{
	public delegate void SuccessCallback(string jsonResponse, object cbObject);

	public class BrainCloudWrapper : MonoBehaviour
	{
		private const string PREF_PROFILE_ID = "brainCloud.profileId";
		private const string PREF_ANONYMOUS_ID = "brainCloud.anonymousId";

		private List<Action> _answers = new List<Action>();

		/// <summary>
		/// The profile of the current session; null until authenticated.
		/// </summary>
		internal string sessionProfileId;

		public BrainCloudClient Client { get; private set; }
		public BrainCloudVirtualCurrency VirtualCurrencyService { get; private set; }
		public BrainCloudPlayerState PlayerStateService { get; private set; }
		public BrainCloudEntity EntityService { get; private set; }
		public BrainCloudGlobalEntity GlobalEntityService { get; private set; }
		public BrainCloudSocialLeaderboard LeaderboardService { get; private set; }
		public BrainCloudScript ScriptService { get; private set; }
		public BrainCloudGlobalStatistics GlobalStatisticsService { get; private set; }
		public BrainCloudPlayerStatistics PlayerStatisticsService { get; private set; }
		public BrainCloudGamification GamificationService { get; private set; }
		public BrainCloudIdentity IdentityService { get; private set; }
		public BrainCloudAppStore AppStoreService { get; private set; }

		void Awake()
		{
			Client = new BrainCloudClient(this);
		}

		public void Init()
		{
			Client.initialized = true;
			VirtualCurrencyService = new BrainCloudVirtualCurrency { _w = this };
			PlayerStateService = new BrainCloudPlayerState { _w = this };
			EntityService = new BrainCloudEntity { _w = this };
			GlobalEntityService = new BrainCloudGlobalEntity { _w = this };
			LeaderboardService = new BrainCloudSocialLeaderboard { _w = this };
			ScriptService = new BrainCloudScript { _w = this };
			GlobalStatisticsService = new BrainCloudGlobalStatistics { _w = this };
			PlayerStatisticsService = new BrainCloudPlayerStatistics { _w = this };
			GamificationService = new BrainCloudGamification { _w = this };
			IdentityService = new BrainCloudIdentity { _w = this };
			AppStoreService = new BrainCloudAppStore { _w = this };
		}

		void Update()
		{
			// Answers queued by the callbacks themselves wait for the next Update.
			Action[] answers = _answers.ToArray();
			_answers.Clear();
			foreach (Action answer in answers)
			{
				answer();
			}
		}

		public string GetStoredProfileId()
		{
			return PlayerPrefs.GetString(PREF_PROFILE_ID);
		}

		public string GetStoredAnonymousId()
		{
			return PlayerPrefs.GetString(PREF_ANONYMOUS_ID);
		}

		/// <summary>
		/// Signs in to the stored profile, or makes a new one when there is none on the server.
		/// </summary>
		public void AuthenticateAnonymous(SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Request(false, () =>
			{
				if (string.IsNullOrEmpty(GetStoredAnonymousId()))
				{
					PlayerPrefs.SetString(PREF_ANONYMOUS_ID, Guid.NewGuid().ToString());
				}
				JObject profile = BrainCloudServer.Profile(GetStoredProfileId());
				bool newUser = profile == null;
				if (newUser)
				{
					profile = BrainCloudServer.NewProfile();
				}
				profile["anonymousId"] = GetStoredAnonymousId();
				return SignIn(profile, newUser);
			}, success, failure, cbObject);
		}

		public void AuthenticateEmailPassword(string email, string password, bool forceCreate, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Request(false, () =>
			{
				JObject profile = BrainCloudServer.ProfileByEmail(email);
				bool newUser = profile == null;
				if (newUser)
				{
					if (!forceCreate)
					{
						throw new BrainCloudError(BrainCloudError.MISSING_IDENTITY, "No profile with this email");
					}
					profile = BrainCloudServer.NewProfile();
					profile["email"] = email;
					profile["password"] = password;
				}
				else if ((string)profile["password"] != password)
				{
					throw new BrainCloudError(BrainCloudError.WRONG_PASSWORD, "Wrong password");
				}
				return SignIn(profile, newUser);
			}, success, failure, cbObject);
		}

		private JToken SignIn(JObject profile, bool newUser)
		{
			sessionProfileId = (string)profile["profileId"];
			PlayerPrefs.SetString(PREF_PROFILE_ID, sessionProfileId);
			return new JObject { ["profileId"] = sessionProfileId, ["newUser"] = newUser, ["server_time"] = BrainCloudServer.Now() };
		}

		/// <summary>
		/// Queues the request; the server handles it and the answer goes out on the next Update.
		/// op answers the response's data (null: an empty response) or throws BrainCloudError.
		/// </summary>
		internal void Request(bool needsSession, Func<JToken> op, SuccessCallback success, FailureCallback failure, object cbObject)
		{
			_answers.Add(() =>
			{
				string response;
				try
				{
					BrainCloudServer.Load();
					if (needsSession && sessionProfileId == null)
					{
						throw new BrainCloudError(BrainCloudError.NO_SESSION, "No session");
					}
					JToken data = op();
					BrainCloudServer.Save();
					response = data == null ? string.Empty : new JObject { ["data"] = data, ["status"] = 200 }.ToString(Formatting.None);
				}
				catch (Exception ex) when (ex is BrainCloudError || ex is JsonException)
				{
					BrainCloudError e = ex as BrainCloudError ?? new BrainCloudError(BrainCloudError.BAD_REQUEST, ex.Message);
					string json = new JObject { ["status"] = e.status, ["reason_code"] = e.reasonCode, ["status_message"] = e.Message }.ToString(Formatting.None);
					if (failure != null) failure(e.status, e.reasonCode, json, cbObject);
					return;
				}
				if (success != null) success(response, cbObject);
			});
		}
	}

	public class BrainCloudClient
	{
		private BrainCloudWrapper _w;
		internal bool initialized;

		public BrainCloudAuthentication AuthenticationService { get; private set; }

		internal BrainCloudClient(BrainCloudWrapper wrapper)
		{
			_w = wrapper;
			AuthenticationService = new BrainCloudAuthentication { _w = wrapper };
		}

		public bool IsInitialized()
		{
			return initialized;
		}

		public bool IsAuthenticated()
		{
			return _w.sessionProfileId != null;
		}
	}

	public class BrainCloudAuthentication : BrainCloudService
	{
		/// <summary>
		/// The server would mail a reset link; here it prints that it did.
		/// </summary>
		public void ResetEmailPassword(string email, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			_w.Request(false, () =>
			{
				if (BrainCloudServer.ProfileByEmail(email) == null)
				{
					throw new BrainCloudError(BrainCloudError.MISSING_IDENTITY, "No profile with this email");
				}
				Debug.Log("brainCloud: password reset email sent to " + email);
				return new JObject();
			}, success, failure, cbObject);
		}
	}
}
