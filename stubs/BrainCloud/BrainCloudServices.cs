// Stand-in for the brainCloud client's services (virtual currency, player state, entities, global
// entities, leaderboards, scripts, statistics, gamification, identity, app store): each call is a
// request to the in-memory server (BrainCloudServer.cs) answered on the wrapper's next Update.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BrainCloud
{
	public abstract class BrainCloudService
	{
		internal BrainCloudWrapper _w;

		/// <summary>
		/// The signed-in profile.
		/// </summary>
		internal JObject Player { get { return BrainCloudServer.Profile(_w.sessionProfileId); } }

		internal void Send(System.Func<JToken> op, SuccessCallback success, FailureCallback failure, object cbObject)
		{
			_w.Request(true, op, success, failure, cbObject);
		}

		internal static BrainCloudError NotFound(string what)
		{
			return new BrainCloudError(BrainCloudError.NOT_FOUND, what + " not found");
		}
	}

	public class BrainCloudVirtualCurrency : BrainCloudService
	{
		/// <summary>
		/// A null vcId answers every currency.
		/// </summary>
		public void GetCurrency(string vcId, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => new JObject { ["currencyMap"] = new JObject(((JObject)Player["currencies"]).Properties().Where(c => vcId == null || c.Name == vcId)) }, success, failure, cbObject);
		}
	}

	public class BrainCloudPlayerState : BrainCloudService
	{
		public void GetAttributes(SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => new JObject { ["attributes"] = Player["attributes"].DeepClone() }, success, failure, cbObject);
		}

		public void UpdateAttributes(string jsonAttributes, bool wipeExisting, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				JObject attributes = (JObject)Player["attributes"];
				if (wipeExisting) attributes.RemoveAll();
				attributes.Merge(JObject.Parse(jsonAttributes));
				return new JObject { ["attributes"] = attributes.DeepClone() };
			}, success, failure, cbObject);
		}
	}

	public class BrainCloudEntity : BrainCloudService
	{
		/// <summary>
		/// Answers an empty response when the player has no singleton of that type.
		/// </summary>
		public void GetSingleton(string entityType, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => Player["singletons"][entityType]?.DeepClone(), success, failure, cbObject);
		}

		public void UpdateSingleton(string entityType, string jsonEntityData, string jsonEntityAcl, long version, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			// Both the ACL and the version are ignored, so no version conflict is ever raised,
			// while brainCloud rejects a version that differs from the stored one unless -1 is
			// passed.
			Send(() =>
			{
				JToken old = Player["singletons"][entityType];
				JObject entity = new JObject
				{
					["entityId"] = old == null ? BrainCloudServer.NewId() : old["entityId"],
					["entityType"] = entityType,
					["version"] = old == null ? 1 : (long)old["version"] + 1,
					["data"] = BrainCloudServer.Parse(jsonEntityData),
					["updatedAt"] = BrainCloudServer.Now()
				};
				Player["singletons"][entityType] = entity;
				return entity.DeepClone();
			}, success, failure, cbObject);
		}
	}

	public class BrainCloudGlobalEntity : BrainCloudService
	{
		private static JObject Entities { get { return (JObject)BrainCloudServer.State["entities"]; } }

		private static JToken Entity(string entityId)
		{
			JToken entity = Entities[entityId];
			if (entity == null) throw NotFound("Entity " + entityId);
			return entity;
		}

		private static JObject List(System.Func<JToken, bool> match, int maxReturn)
		{
			return new JObject { ["entityList"] = new JArray(Entities.Values().Where(match).Take(maxReturn).Select(e => e.DeepClone())) };
		}

		public void CreateEntity(string entityType, long timeToLive, string jsonEntityAcl, string jsonEntityData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			// The timeToLive and ACL arguments are ignored, so these entities never expire, while
			// brainCloud deletes a global entity once a positive time to live runs out.
			Send(() =>
			{
				JObject entity = new JObject
				{
					["entityId"] = BrainCloudServer.NewId(),
					["entityType"] = entityType,
					["entityIndexedId"] = null,
					["ownerId"] = _w.sessionProfileId,
					["version"] = 1,
					["data"] = BrainCloudServer.Parse(jsonEntityData),
					["updatedAt"] = BrainCloudServer.Now()
				};
				Entities[(string)entity["entityId"]] = entity;
				return entity.DeepClone();
			}, success, failure, cbObject);
		}

		public void ReadEntity(string entityId, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => Entity(entityId).DeepClone(), success, failure, cbObject);
		}

		/// <summary>
		/// The version is not checked (the callers pass -1, no locking).
		/// </summary>
		public void UpdateEntity(string entityId, long version, string jsonEntityData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				JToken entity = Entity(entityId);
				entity["data"] = BrainCloudServer.Parse(jsonEntityData);
				entity["version"] = (long)entity["version"] + 1;
				entity["updatedAt"] = BrainCloudServer.Now();
				return entity.DeepClone();
			}, success, failure, cbObject);
		}

		public void DeleteEntity(string entityId, long version, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				// The version argument is ignored, so any existing entity is deleted.
				Entity(entityId);
				Entities.Remove(entityId);
				return new JObject();
			}, success, failure, cbObject);
		}

		/// <summary>
		/// The entities whose fields equal every field of the where JSON, at most maxReturn of them.
		/// </summary>
		public void GetList(string whereJson, string orderByJson, long maxReturn, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				JObject where = JObject.Parse(whereJson);
				// Each where field must equal the entity's value exactly, so query operators that
				// brainCloud accepts, such as $gt, are compared as plain values. orderByJson is
				// ignored and entities keep their stored order.
				return List(e => where.Properties().All(f => JToken.DeepEquals(e.SelectToken(f.Name), f.Value)), (int)maxReturn);
			}, success, failure, cbObject);
		}

		public void GetListByIndexedId(string entityIndexedId, long maxReturn, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => List(e => (string)e["entityIndexedId"] == entityIndexedId, (int)maxReturn), success, failure, cbObject);
		}
	}

	public class BrainCloudSocialLeaderboard : BrainCloudService
	{
		public enum SortOrder
		{
			HIGH_TO_LOW
		}

		private static JObject Board(string leaderboardId)
		{
			JObject boards = (JObject)BrainCloudServer.State["leaderboards"];
			if (boards[leaderboardId] == null) boards[leaderboardId] = new JObject();
			return (JObject)boards[leaderboardId];
		}

		/// <summary>
		/// Keeps the player's best score.
		/// </summary>
		public void PostScoreToLeaderboard(string leaderboardId, long score, string jsonOtherData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				JObject board = Board(leaderboardId);
				JToken old = board[_w.sessionProfileId];
				// The board's configured type is not consulted. Only a higher score replaces the
				// stored one, whereas brainCloud may keep the latest or an accumulated score
				// depending on that setting.
				if (old == null || score > (long)old["score"])
				{
					board[_w.sessionProfileId] = new JObject { ["playerId"] = _w.sessionProfileId, ["score"] = score, ["data"] = BrainCloudServer.Parse(jsonOtherData), ["createdAt"] = BrainCloudServer.Now() };
				}
				return new JObject();
			}, success, failure, cbObject);
		}

		public void RemovePlayerScore(string leaderboardId, int versionId, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				// versionId is ignored, so the score is removed from the current board only.
				if (!Board(leaderboardId).Remove(_w.sessionProfileId)) throw NotFound("Score");
				return new JObject();
			}, success, failure, cbObject);
		}

		/// <summary>
		/// Entries startIndex to endIndex (inclusive, from 0) of the board ranked high to low; rank counts from 1.
		/// </summary>
		public void GetGlobalLeaderboardPage(string leaderboardId, SortOrder sort, int startIndex, int endIndex, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				// The sort argument is ignored: ranks always go by score from high to low, and
				// ties go to the earlier createdAt.
				JToken[] ranked = Board(leaderboardId).Values().OrderByDescending(e => (long)e["score"]).ThenBy(e => (long)e["createdAt"]).ToArray();
				JArray page = new JArray();
				for (int i = startIndex; i <= endIndex && i < ranked.Length; i++)
				{
					JObject entry = (JObject)ranked[i].DeepClone();
					entry["rank"] = i + 1;
					// The name is always empty here, while brainCloud gives the player's name.
					entry["name"] = "";
					page.Add(entry);
				}
				return new JObject { ["leaderboardId"] = leaderboardId, ["leaderboard"] = page, ["moreAfter"] = endIndex + 1 < ranked.Length };
			}, success, failure, cbObject);
		}
	}

	public class BrainCloudScript : BrainCloudService
	{
		/// <summary>
		/// The stand-in runs no script code: every script answers the parameters it was given.
		/// </summary>
		public void RunScript(string scriptName, string jsonScriptData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => new JObject { ["success"] = true, ["response"] = BrainCloudServer.Parse(jsonScriptData) }, success, failure, cbObject);
		}
	}

	public class BrainCloudGlobalStatistics : BrainCloudService
	{
		public void IncrementGlobalStats(string jsonData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => BrainCloudServer.Increment(BrainCloudServer.State["statistics"], jsonData), success, failure, cbObject);
		}
	}

	public class BrainCloudPlayerStatistics : BrainCloudService
	{
		public void IncrementUserStats(string jsonData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => BrainCloudServer.Increment(Player["statistics"], jsonData), success, failure, cbObject);
		}
	}

	public class BrainCloudGamification : BrainCloudService
	{
		public void ReadXpLevelsMetaData(SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => new JObject { ["xp_levels"] = BrainCloudServer.Catalogue["xpLevels"].DeepClone() }, success, failure, cbObject);
		}
	}

	public class BrainCloudIdentity : BrainCloudService
	{
		public void GetIdentities(SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				JObject identities = new JObject();
				if (Player["anonymousId"] != null) identities["Anonymous"] = Player["anonymousId"];
				if (Player["email"] != null) identities["Email"] = Player["email"];
				return new JObject { ["identities"] = identities };
			}, success, failure, cbObject);
		}

		/// <summary>
		/// Fails with 40212 when another profile has the email; this profile's own email is replaced.
		/// </summary>
		public void AttachEmailIdentity(string email, string password, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				JObject owner = BrainCloudServer.ProfileByEmail(email);
				if (owner != null && owner != Player) throw new BrainCloudError(BrainCloudError.EMAIL_TAKEN, "Email attached to another profile");
				Player["email"] = email;
				Player["password"] = password;
				return new JObject();
			}, success, failure, cbObject);
		}

		public void DetachEmailIdentity(string email, bool continueAsAnonymous, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				if ((string)Player["email"] != email) throw new BrainCloudError(BrainCloudError.MISSING_IDENTITY, "Email not attached to this profile");
				Player.Remove("email");
				Player.Remove("password");
				return new JObject();
			}, success, failure, cbObject);
		}
	}

	public class BrainCloudAppStore : BrainCloudService
	{
		/// <summary>
		/// The catalogue's products; the store gives the prices, so storeId and userCurrency change nothing.
		/// </summary>
		public void GetSalesInventory(string storeId, string userCurrency, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() => new JObject { ["productInventory"] = BrainCloudServer.Catalogue["products"].DeepClone() }, success, failure, cbObject);
		}

		/// <summary>
		/// Accepts a receipt naming a catalogue product and carrying a token, awards the product's
		/// currencies and answers the new balances.
		/// </summary>
		public void VerifyPurchase(string storeId, string receiptJson, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			Send(() =>
			{
				JObject receipt = JObject.Parse(receiptJson);
				JToken product = BrainCloudServer.Catalogue["products"].FirstOrDefault(p => (string)p["itemId"] == (string)receipt["productId"]);
				if (product == null || string.IsNullOrEmpty((string)receipt["token"])) throw new BrainCloudError(BrainCloudError.RECEIPT_REFUSED, "Receipt refused");
				JObject currencies = (JObject)Player["currencies"];
				foreach (JProperty award in ((JObject)product["currency"]).Properties())
				{
					JToken c = currencies[award.Name];
					c["balance"] = (long)c["balance"] + (long)award.Value;
					c["purchased"] = (long)c["purchased"] + (long)award.Value;
				}
				return new JObject { ["transactionSummary"] = new JObject { ["productId"] = product["itemId"], ["token"] = receipt["token"] }, ["currency"] = currencies.DeepClone() };
			}, success, failure, cbObject);
		}
	}
}
