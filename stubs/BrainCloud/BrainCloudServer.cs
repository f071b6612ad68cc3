// Stand-in for the brainCloud server: a JSON document in braincloud-server.json under
// Application.persistentDataPath, read before and written after each request (profiles with their
// attributes, singletons, currencies, statistics and email identity; global entities; leaderboards;
// global statistics). Its catalogue (products, XP levels, currencies) is catalogue.json next to the
// program. Reason codes: 40304 no session, 40208 no such identity, 40307 wrong password, 40212 email
// attached to another profile; 40001 (unreadable JSON), 40332 (not found) and 40601 (receipt refused)
// are this stand-in's own.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BrainCloud
{
	internal class BrainCloudError : Exception
	{
		internal const int BAD_REQUEST = 40001;
		internal const int MISSING_IDENTITY = 40208;
		internal const int EMAIL_TAKEN = 40212;
		internal const int NO_SESSION = 40304;
		internal const int WRONG_PASSWORD = 40307;
		internal const int NOT_FOUND = 40332;
		internal const int RECEIPT_REFUSED = 40601;

		internal int status;
		internal int reasonCode;

		internal BrainCloudError(int reason, string message) : base(message)
		{
			status = reason == NO_SESSION || reason == WRONG_PASSWORD ? 403 : 400;
			reasonCode = reason;
		}
	}

	internal static class BrainCloudServer
	{
		private const string FILE_NAME = "braincloud-server.json";

		private static string _path;
		private static JObject _catalogue;

		internal static JObject Catalogue
		{
			get
			{
				if (_catalogue == null)
				{
					_catalogue = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")));
				}
				return _catalogue;
			}
		}

		internal static JObject State { get; private set; }

		/// <summary>
		/// Each request reads the server from its file and writes it back after.
		/// </summary>
		internal static void Load()
		{
			_path = Path.Combine(Application.persistentDataPath, FILE_NAME);
			State = File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path)) : new JObject
			{
				["profiles"] = new JObject(),
				["entities"] = new JObject(),
				["leaderboards"] = new JObject(),
				["statistics"] = new JObject()
			};
		}

		internal static void Save()
		{
			File.WriteAllText(_path, State.ToString());
		}

		internal static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		internal static string NewId()
		{
			return Guid.NewGuid().ToString();
		}

		internal static JObject Profile(string profileId)
		{
			return string.IsNullOrEmpty(profileId) ? null : (JObject)State["profiles"][profileId];
		}

		internal static JObject ProfileByEmail(string email)
		{
			return (JObject)State["profiles"].Values().FirstOrDefault(p => (string)p["email"] == email);
		}

		internal static JObject NewProfile()
		{
			JObject currencies = new JObject();
			foreach (JProperty c in ((JObject)Catalogue["currencies"]).Properties())
			{
				currencies[c.Name] = new JObject { ["balance"] = c.Value, ["purchased"] = 0 };
			}
			JObject profile = new JObject
			{
				["profileId"] = NewId(),
				["attributes"] = new JObject(),
				["singletons"] = new JObject(),
				["currencies"] = currencies,
				["statistics"] = new JObject()
			};
			State["profiles"][(string)profile["profileId"]] = profile;
			return profile;
		}

		/// <summary>
		/// Adds each {"name": amount} of increments to the statistics and answers them all.
		/// </summary>
		internal static JToken Increment(JToken statistics, string increments)
		{
			foreach (JProperty inc in JObject.Parse(increments).Properties())
			{
				statistics[inc.Name] = (long)(statistics[inc.Name] ?? 0) + (long)inc.Value;
			}
			return new JObject { ["statistics"] = statistics.DeepClone() };
		}

		/// <summary>
		/// Parses optional JSON data, an empty object when none is given.
		/// </summary>
		internal static JToken Parse(string json)
		{
			return string.IsNullOrEmpty(json) ? new JObject() : JToken.Parse(json);
		}
	}
}
