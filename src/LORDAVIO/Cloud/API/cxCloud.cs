using System;
using System.Collections.Generic;
using LitJson;
using BrainCloud;
using UnityEngine;
using JsonFx.Json;

namespace LORDAVIO.Cloud.API {

    public static class cxCloud
    {

        internal static string _authenticationData;
        static System.DateTime _authTime = System.DateTime.MinValue;
        static System.DateTime _lastApiCall = System.DateTime.MinValue;
        static private long _serverTimeAtAuthentication;

        private static BrainCloudWrapper _bc;
        private const float SESSION_TIMEOUT = 1200f;
        private static IapEventHandler _iapHandler;

        public static long serverTime
        {
            get 
            {
                if(IsAuthenticated())
                {
                    return _serverTimeAtAuthentication + (long)(realtimeSinceAuthentication * 1000);
                }
                return 0;
            }
        }

        public static long serverTimeEstimated
        {
            get
            {
                long currentServerTime = serverTime;
                if(currentServerTime > 0) 
                {
                    return currentServerTime;
                }
                return GetCurrentUnixTimestampMillis();
            }
        }

        public static long GetCurrentUnixTimestampMillis()
        {
            TimeSpan timeSpan = (DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            return (long)timeSpan.TotalMilliseconds;
        }

        public static System.DateTime GetCurrentUniversalTime()
        {
            return DateTime.Now.ToUniversalTime();
        }

        public static void Authenticate(Action<CloudResult> succeeded = null, Action<CloudResult> failed = null)
        {
            if(_bc == null) 
            {
                GameObject bcObject = new GameObject();
                _bc = bcObject.AddComponent<BrainCloudWrapper>();
                _bc.Init();
                GameObject.DontDestroyOnLoad(bcObject);
            }

            // If we are already authenticated, just return
            if(IsAuthenticated()) 
            {
                if(succeeded != null) 
                {
                    succeeded(new CloudResult(_authenticationData));
                }
            }
            else 
            {
                // Call brainCloud API to log in
                if(!_bc.Client.IsInitialized())
                {
                    _bc.Init();
                }

                _bc.AuthenticateAnonymous(delegate (string response, object cbObject) {

                    _SetAuthenticationData(response);
                    PlayerPrefs.Save();
                    LogApiCall();

                    if(succeeded != null) 
                    {
                        succeeded(new CloudResult(_authenticationData));
                    }

                }, delegate (int status, int reasonCode, string jsonError, System.Object cbObject) {

                    if(failed != null) 
                    {
                        failed(new CloudResult(reasonCode, jsonError, jsonError));
                    }

                });
            }
        }

        public static float realtimeSinceAuthentication
        {
            get 
            {
                if(_authTime == System.DateTime.MinValue) 
                {
                    return -1;
                }
                var t = GetCurrentUniversalTime().Subtract(_authTime);
                return (float)t.TotalSeconds;
            }
        }

        static private float remainingSessionTime
        {
            get
            {
                float timeLeft = 0;
                if(cxCloud._lastApiCall > System.DateTime.MinValue)
                {
                    var t = cxCloud.GetCurrentUniversalTime().Subtract(cxCloud._lastApiCall);
                    timeLeft = (SESSION_TIMEOUT - (float)t.TotalSeconds);
                    if(timeLeft < 0) 
                    {
                        timeLeft = 0;
                    }
                }
                return timeLeft;
            }
        }


        static private void LogApiCall()
        {
            _lastApiCall = cxCloud.GetCurrentUniversalTime();
        }

        internal static void _SetAuthenticationData(string responseJson)
        {
            _authenticationData = responseJson;
            _authTime = GetCurrentUniversalTime();
            var json = JsonMapper.ToObject(_authenticationData);
            double serverTimeAtAuth = 0;
            if(Double.TryParse(json["data"]["server_time"].ToString(), out serverTimeAtAuth))
            {
                _serverTimeAtAuthentication = (long)serverTimeAtAuth;
            }
        }

        public static BrainCloudWrapper GetBC() 
        {
            return _bc;
        }

        public static bool IsAuthenticated()
        {
            if(_bc == null)
            { 
                return false; 
            }

            // Are we locallay authenticated?
            if(_bc.Client.IsAuthenticated())
            {
                // There is a point where the session will have gone stale.
                // Local authentication can be out of date if the app has been running too long and the server 
                // authentication has gone stale. We need to check our local session time. 
                if(cxCloud.remainingSessionTime <= 0) 
                {
                    return false;
                }

                return true;
            } 
            return false;
        }


        static private string GetClientId() 
        {
            #if UNITY_ANDROID

                using (AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                    AndroidJavaObject activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject contentResolver = activity.Call<AndroidJavaObject>("getContentResolver");
                    AndroidJavaClass secureClass = new AndroidJavaClass("android.provider.Settings$Secure");
                    return secureClass.CallStatic<string>("getString", contentResolver, "android_id");
                }
            #else
                return string.Empty;
            #endif        
        }



        public static void GetVirtualCurrencies(System.Action<CloudResultCurrencies> succeeded, System.Action<CloudResult> failed)
        {
            _bc.VirtualCurrencyService.GetCurrency(
	            null, // no partition
	            delegate (string response, object cbObject) {

                    Dictionary<string, int> currenciesFound = new Dictionary<string, int>();

                    JsonData jsonResult = JsonMapper.ToObject(response);
                    foreach (string key in jsonResult["data"]["currencyMap"].Keys)
                    {
                        currenciesFound.Add(key, (int)jsonResult["data"]["currencyMap"][key]["balance"]);
                    }

                    if(succeeded != null)
                    {
		                succeeded(new CloudResultCurrencies(response, currenciesFound));
                    }

                    LogApiCall();
            },
	        delegate (int status, int reasonCode, string jsonError, object cbObject) {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
 	        });
        }

        public static string CloudUserId()
        {
            if(_bc == null) 
            {
                GameObject bcObject = new GameObject();
                _bc = bcObject.AddComponent<BrainCloudWrapper>();
                _bc.Init();
                GameObject.DontDestroyOnLoad(bcObject);
            }

            return _bc.GetStoredProfileId();
        }

        public static void GetUserAttributes(System.Action<CloudResultKeyPairs> succeeded, System.Action<CloudResult> failed)
        {
            _bc.PlayerStateService.GetAttributes(delegate (string response, object cbObject) {

                Dictionary<string, string> kvps = new Dictionary<string, string>();
                
                JsonData jsonResult = JsonMapper.ToObject(response);
                if(jsonResult["data"].Keys.Contains("attributes"))
                {
                    foreach (string key in jsonResult["data"]["attributes"].Keys)
                    {
                        kvps.Add(key, jsonResult["data"]["attributes"][key].ToString());
                    }
                }

                if(succeeded != null)
                {
		            succeeded(new CloudResultKeyPairs(response, kvps));
                }

                LogApiCall();
           },
	       delegate (int status, int reasonCode, string jsonError, object cbObject) {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
 	       });
        }    

        public static void UpdateUserAttribute(string name, string value, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            // Create payload
            var dict = new Dictionary<string, object>{{name, value}};
            var dataJson = JsonFx.Json.JsonWriter.Serialize(dict);

            _bc.PlayerStateService.UpdateAttributes(dataJson, false, delegate (string response, object cbObject) {

                JsonMapper.ToObject(response);

                if(succeeded != null)
                {
		            succeeded(new CloudResult(response));
                }

                LogApiCall();
           },
	       delegate (int status, int reasonCode, string jsonError, object cbObject) 
           {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
 	       });
        }

        
        public static void GetUserSingeltonData(string typeId, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            _bc.EntityService.GetSingleton(typeId, delegate (string response, object cbObject) 
           {
                if(string.IsNullOrEmpty(response))
                {
                    if(succeeded != null)
                    {
		                succeeded(new CloudResult(string.Empty));
                    }
                }
                else
                {
                    JsonData jsonResult = JsonMapper.ToObject(response);

                    if(succeeded != null)
                    {
		                succeeded(new CloudResult(response, jsonResult["data"]["data"].ToJson()));
                    }
                }

                LogApiCall();
           },
	       delegate (int status, int reasonCode, string jsonError, object cbObject) {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
 	       });
        }

        
        public static void UpdateUserSingeltonData(string typeId, string json, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            _bc.EntityService.UpdateSingleton(typeId,  // singleton type id
                                                    json,  //json

                                                    null,   // acl - public read, owner write. this is good enough. 
                                                    -1,   // version - don't use
                                                    delegate (string response, object cbObject) {

                if(succeeded != null)
                {
		            succeeded(new CloudResult(response, typeId));
                }

                LogApiCall();
           },
	       delegate (int status, int reasonCode, string jsonError, object cbObject) {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
 	       });

        }

       
        public static void DeleteGlobalData(string entityId, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            _bc.GlobalEntityService.DeleteEntity(entityId, -1, delegate(string response, object cbObject) {

                if(succeeded != null)
                {
		            succeeded(new CloudResult(response));
                }

                LogApiCall();
           },
	       delegate(int status, int reasonCode, string jsonError, object cbObject) {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
 	       });
        }

        
        public static void CreateGlobalData(string type, string json, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            _bc.GlobalEntityService.CreateEntity(
                                                                type, // Entity type id
                                                                0,// Time to live
                                                                null, // parent acl
                                                                json,  // json string that will be parsed by other users when GetGlobalDataList
                                                                delegate(string response, object cbObject) {
                                                                    
                                                                    JsonData jsonResult = JsonMapper.ToObject(response);
                                                                    if(succeeded != null)
                                                                    {
		                                                                succeeded(new CloudResult(response, jsonResult["data"]["entityId"].ToString()));
                                                                    }

                                                                    LogApiCall();
                                                               },
	                                                            delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                                    if(failed != null)
                                                                    {
                                                                        failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                    }
 	                                                           });
        }

        public static void UpdateGlobalData(string entityId, string json, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            _bc.GlobalEntityService.UpdateEntity(
                                                                entityId, // Entity id
                                                                -1, // This is Optimistic locking version data.  Set to -1 to bypass locking
                                                                json,  // json string that will be parsed by other users when GetGlobalDataList
                                                                delegate(string response, object cbObject) {
                                                                    
                                                                    if(succeeded != null)
                                                                    {
		                                                                succeeded(new CloudResult(response, entityId));
                                                                    }

                                                                    LogApiCall();
                                                               },
	                                                            delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                                    if(failed != null)
                                                                    {
                                                                        failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                    }
 	                                                           });


        }

        public static void GetGlobalDataListByIndex(string indexId, int maxReturn, System.Action<CloudResultList> succeeded, System.Action<CloudResult> failed)
        {

            _bc.GlobalEntityService.GetListByIndexedId(indexId,
                                                                            maxReturn, 
                                                                        delegate(string response, object cbObject) 
                                                                        {
                                                                            List<string> jsonStrings = new List<string>();

                                                                            // response will always be json
                                                                            JsonData jsonResult = JsonMapper.ToObject(response);
                                                                            for(int i = 0;i < jsonResult["data"]["entityList"].Count; ++i)
                                                                            {
                                                                                JsonData entityData = jsonResult["data"]["entityList"][i];    
                                                                                jsonStrings.Add(entityData["data"].ToJson());
                                                                            }
                                                                        
                                                                            if(succeeded != null)
                                                                            {
		                                                                        succeeded(new CloudResultList(response, jsonStrings));
                                                                            }
                                                                            LogApiCall();
                                                                        },
	                                                                    delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                                            if(failed != null)
                                                                            {
                                                                                failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                            }
 	                                                                   });
        }    

        public static void GetGlobalDataListByType(string type, int maxReturn, System.Action<CloudResultList> succeeded, System.Action<CloudResult> failed)
        {
            var query = "{ \"entityType\": \"" + type + "\" }";
            _bc.GlobalEntityService.GetList(query,
                                                                    "",
                                                                    maxReturn, 
                                                                delegate(string response, object cbObject) 
                                                                {

                                                                    // response will always be json
                                                                    List<string> jsonStrings = new List<string>();

                                                                    JsonData jsonResult = JsonMapper.ToObject(response);
                                                                    for(int i = 0;i < jsonResult["data"]["entityList"].Count; ++i)
                                                                    {
                                                                        JsonData entityData = jsonResult["data"]["entityList"][i];  
                                                                        jsonStrings.Add(entityData["data"].ToJson());
                                                                    }

                                                                    if(succeeded != null)
                                                                    {
		                                                                succeeded(new CloudResultList(response, jsonStrings));
                                                                    }
                                                                    LogApiCall();
                                                                },
	                                                            delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                                    if(failed != null)
                                                                    {
                                                                        failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                    }
 	                                                           });
        }    
        

        public static void GetGlobalDataListByOwner(string owner, int maxReturn, System.Action<CloudResultList> succeeded, System.Action<CloudResult> failed)
        {
            if(string.IsNullOrEmpty(owner))
            {
                owner = CloudUserId();
            }
            var query = "{ \"ownerId\": \"" + owner + "\" }";
            _bc.GlobalEntityService.GetList(query,
                                                                    "",
                                                                    maxReturn, 
                                                                delegate(string response, object cbObject) 
                                                                {
                                                                    // response will always be json
                                                                    List<string> jsonStrings = new List<string>();

                                                                    JsonData jsonResult = JsonMapper.ToObject(response);
                                                                    for(int i = 0;i < jsonResult["data"]["entityList"].Count; ++i)
                                                                    {
                                                                        JsonData entityData = jsonResult["data"]["entityList"][i];  
                                                                        jsonStrings.Add(entityData["data"].ToJson());
                                                                    }
                                                                    
                                                                    if(succeeded != null)
                                                                        {
		                                                                   succeeded(new CloudResultList(response, jsonStrings));
                                                                        }
                                                                    LogApiCall();
                                                                },
	                                                            delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                                    if(failed != null)
                                                                    {
                                                                        failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                    }
 	                                                           });
        }    

        public static void GetGlobalData(string entityId, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            _bc.GlobalEntityService.ReadEntity(entityId,
                                                        delegate(string response, object cbObject) 
                                                        {
                                                            JsonData jsonResult = JsonMapper.ToObject(response);

                                                            if(succeeded != null)
                                                            {
		                                                        succeeded(new CloudResult(response, jsonResult["data"]["data"].ToJson()));
                                                            }
                                                            LogApiCall();
                                                        },
	                                                    delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                            if(failed != null)
                                                            {
                                                                failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                            }
 	                                                   });
        }    

        public static void GetGlobalDataListByOwnerType(string owner, string type, int maxReturn, System.Action<CloudResultList> succeeded, System.Action<CloudResult> failed)
        {
            if(string.IsNullOrEmpty(owner))
            {
                owner = CloudUserId();
            }
            var query = "{ \"ownerId\": \"" + owner + "\", \"entityType\": \"" + type + "\" }";
            _bc.GlobalEntityService.GetList(query,
                                                                    "",
                                                                    maxReturn, 
                                                                delegate(string response, object cbObject) 
                                                                {

                                                                    // response will always be json
                                                                    List<string> jsonStrings = new List<string>();

                                                                    JsonData jsonResult = JsonMapper.ToObject(response);
                                                                    for(int i = 0;i < jsonResult["data"]["entityList"].Count; ++i)
                                                                    {
                                                                        JsonData entityData = jsonResult["data"]["entityList"][i]; 
                                                                        jsonStrings.Add(entityData["data"].ToJson());
                                                                    }

                                                                    if(succeeded != null)
                                                                    {
		                                                                succeeded(new CloudResultList(response, jsonStrings));
                                                                    }
                                                                    LogApiCall();
                                                                },
	                                                            delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                                    if(failed != null)
                                                                    {
                                                                        failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                    }
 	                                                           });
        }  



        public static void PostToLeaderboard(string leaderboardId, long score, string json, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {

            // Send payload to brainCloud
            _bc.LeaderboardService.PostScoreToLeaderboard(leaderboardId, score, json,          
                                                            delegate(string response, object cbObject) 
                                                            {

                                                                if(succeeded != null)
                                                                {
		                                                            succeeded(new CloudResult(response));
                                                                }

                                                                LogApiCall();
                                                            },
	                                                        delegate(int status, int reasonCode, string jsonError, object cbObject) {

                                                                if(failed != null)
                                                                {
                                                                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                }
 	                                                       });
        }

        public static void RemoveFromLeaderboard(string leaderboardId, Action<CloudResult> succeeded, Action<CloudResult> failed)
        {

            // Send payload to brainCloud
            _bc.LeaderboardService.RemovePlayerScore(leaderboardId, -1, 
                                                            delegate(string response, object cbObject) 
                                                            {

                                                                if(succeeded != null)
                                                                {
		                                                            succeeded(new CloudResult(response));
                                                                }

                                                                LogApiCall();
                                                            },
	                                                        delegate(int status, int reasonCode, string jsonError, object cbObject) {

                                                                if(failed != null)
                                                                {
                                                                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                }
 	                                                       });
        }


        public static void GetLeaderboardList(string leaderboardId, int startIndex, int endIndex, System.Action<CloudResultLeaderboard> succeeded, System.Action<CloudResult> failed)
        {
            _bc.LeaderboardService.GetGlobalLeaderboardPage(
                                                                leaderboardId,
                                                                BrainCloudSocialLeaderboard.SortOrder.HIGH_TO_LOW,
                                                                startIndex,
                                                                endIndex,
                                                        delegate(string response, object cbObject) 
                                                        {

                                                            // response will always be json
                                                            List<CloudLeaderboardItem> entries = new List<CloudLeaderboardItem>();

                                                            JsonData jsonResult = JsonMapper.ToObject(response);
                                                            for(int i = 0;i < jsonResult["data"]["leaderboard"].Count; ++i)
                                                            {
                                                                JsonData leaderboardEntryData = jsonResult["data"]["leaderboard"][i];
                                                                CloudLeaderboardItem item = new CloudLeaderboardItem();
                                                                item.data = leaderboardEntryData["data"].ToJson();
                                                                item.name = leaderboardEntryData["name"].ToString();
                                                                item.rank = (int)leaderboardEntryData["rank"];
                                                                long score = 0;
                                                                long.TryParse(leaderboardEntryData["score"].ToString(), out score);
                                                                item.score = score; 
                                                                item.owner = leaderboardEntryData["playerId"].ToString();
                                                                
                                                                entries.Add(item);
                                                            }

                                                            long timeBeforeReset = -1;
                                                            if(jsonResult["data"].Keys.Contains("timeBeforeReset"))
                                                            {
                                                                long.TryParse(jsonResult["data"]["timeBeforeReset"].ToString(), out timeBeforeReset);
                                                            }
        
                                                            if(succeeded != null)
                                                            {
		                                                        succeeded(new CloudResultLeaderboard(response, entries, timeBeforeReset));
                                                            }

                                                            LogApiCall();
                                                        },
	                                                    delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                            
                                                            if(failed != null)
                                                            {
                                                                failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                            }
 	                                                   });
        }

        public static void RunServerScript(string scriptName, Dictionary<string, object> parameters, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            string serverPayload = "{";  
            
            if(parameters != null && parameters.Count > 0)
            {
                int counter = 0;
                foreach(var key in parameters.Keys)
                {
                    serverPayload += "\"" + key + "\": " + GetParameterValue(parameters[key]);
                    if(counter < parameters.Keys.Count - 1)
                    {
                        serverPayload += ",";
                    }
                    counter++;
                }
            }
            serverPayload += " }";

            _bc.ScriptService.RunScript(scriptName, serverPayload,          
                                                            delegate(string response, object cbObject) 
                                                            {
                                                                if(succeeded != null)
                                                                {
		                                                            succeeded(new CloudResult(response));
                                                                }

                                                                LogApiCall();
                                                            },
	                                                        delegate(int status, int reasonCode, string jsonError, object cbObject) {

                                                                if(failed != null)
                                                                {
                                                                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                }
 	                                                       });
        }

        static string GetParameterValue(object value)
        {
            if(value is string || value is bool)
            {
                return JsonFx.Json.JsonWriter.Serialize(value);
            }
            return value.ToString();
        }     

        public static void IncrementGlobalStat(string statId, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {

            // Send payload to brainCloud
            _bc.GlobalStatisticsService.IncrementGlobalStats( "{\"" + statId + "\":1}",          
                                                            delegate(string response, object cbObject) 
                                                            {

                                                                var result = JsonMapper.ToObject(response);
                                                                long incrementResult = 0;
                                                                long.TryParse(result["data"]["statistics"][statId].ToString(), out incrementResult);

                                                                if(succeeded != null)
                                                                {
		                                                            succeeded(new CloudResult(response, string.Empty, incrementResult));
                                                                }

                                                                LogApiCall();
                                                            },
	                                                        delegate(int status, int reasonCode, string jsonError, object cbObject) {

                                                                if(failed != null)
                                                                {
                                                                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                }
 	                                                       });
        }

        public static void IncrementUserStat(string statId, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {

            // Send payload to brainCloud
            _bc.PlayerStatisticsService.IncrementUserStats("{\"" + statId + "\":1}",          
                                                            delegate(string response, object cbObject) 
                                                            {

                                                                var result = JsonMapper.ToObject(response);
                                                                long incrementResult = 0;
                                                                long.TryParse(result["data"]["statistics"][statId].ToString(), out incrementResult);

                                                                if(succeeded != null)
                                                                {
		                                                            succeeded(new CloudResult(response, string.Empty, incrementResult));
                                                                }

                                                                LogApiCall();
                                                            },
	                                                        delegate(int status, int reasonCode, string jsonError, object cbObject) {

                                                                if(failed != null)
                                                                {
                                                                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                                }
 	                                                       }, 
                                                           null);
        }

        public static void GetXpLevelsMetaData(System.Action<CloudResultXPLevels> succeeded, System.Action<CloudResult> failed)
        {
            _bc.GamificationService.ReadXpLevelsMetaData(
                                                        delegate(string response, object cbObject) 
                                                        {
                                                            JsonData jsonResult = JsonMapper.ToObject(response);
                                                            List<CloudXPLevelItem> xpLevels = new List<CloudXPLevelItem>();

                                                            for(int i = 0; i < jsonResult["data"]["xp_levels"].Count; ++i)
                                                            {
                                                                CloudXPLevelItem item = new CloudXPLevelItem();
                                                                JsonData xpdata = jsonResult["data"]["xp_levels"][i];
                                                                item.level = (int)xpdata["level"];
                                                                item.name = xpdata["statusTitle"].ToString();
                                                                item.xpRequired = (int)xpdata["experience"];

                                                                if(xpdata.Keys.Contains("reward") && xpdata["reward"].Keys.Contains("currency") )
                                                                {
                                                                    Dictionary<string, int> currenciesFound = new Dictionary<string, int>();

                                                                    // currency rewards can have multiple 
                                                                    foreach (string key in xpdata["reward"]["currency"].Keys)
                                                                    {
                                                                            currenciesFound.Add(key, (int)xpdata["reward"]["currency"][key]);
                                                                    }

                                                                    item.rewards = new CloudResultCurrencies(xpdata["reward"].ToJson(), currenciesFound);
                                                                }

                                                                xpLevels.Add(item);
                                                            }

                                                            if(succeeded != null)
                                                            {
		                                                       succeeded(new CloudResultXPLevels(response, xpLevels));
                                                            }

                                                            LogApiCall();
                                                        },
	                                                    delegate(int status, int reasonCode, string jsonError, object cbObject) {
                                                            
                                                            if(failed != null)
                                                            {
                                                                failed(new CloudResult(reasonCode, jsonError, jsonError));
                                                            }
 	                                                   },
                                                       null);
        }

        public static void LinkAccount(IAccountService account, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            account.LinkAccount(succeeded, failed);
        }

        public static void RestoreAccount(IAccountService account, System.Action<CloudResult> succeeded, System.Action<CloudResult> failed)
        {
            account.AuthenticateInCloud((CloudResult ok) =>
            {
                _bc.AuthenticateAnonymous(delegate (string response, object cbObject) {
                
                    _SetAuthenticationData(response);
                    PlayerPrefs.Save();
                    
                    if(succeeded != null) 
                    {
                        succeeded(new CloudResult(response));
                    }

                    LogApiCall();

                }, delegate (int status, int reasonCode, string jsonError, System.Object cbObject) {
                    if(failed != null) 
                    {
                        failed(new CloudResult(reasonCode, jsonError, jsonError));
                    }
                });

            }, (CloudResult error) =>
            {
                if(failed != null)
                {
                    failed(error);
                }
            });
        }

        public static void GetAccountIdentities(System.Action<AccountIdentities> identities, System.Action<CloudResult> failed)
        {
            _bc.IdentityService.GetIdentities(delegate(string response, object cbObject) {

                if(identities != null)
                {
                    string email = string.Empty;
                    AccountIdentities result = new AccountIdentities();
                    result.deviceAnonymousId = _bc.GetStoredAnonymousId();
                    result.profileId = _bc.GetStoredProfileId();

                    var jsons = JsonMapper.ToObject(response)["data"]["identities"];
                    foreach (string key in jsons.Keys)
                    {
                        result.accountServices.Add(key);              // domain
                        if(key.ToLower() == "email")
                        {
                            email = jsons[key].ToString();
                        }
                    }
                    result.email = email;
                    
                    identities(result);
                }

                LogApiCall();

           }, delegate(int status, int reasonCode, string jsonError, object cbObject) {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
 	        });
        }

        public static void GetIapProducts(System.Action<CloudResultIapProducts> succeeded, System.Action<CloudResult> failed)
        {
            var platform =
                                #if UNITY_ANDROID
                                    "googlePlay";
                                #else
                                    "appleAppStore";
                                #endif   

            _bc.AppStoreService.GetSalesInventory( 
                                                platform,  // google or apple
                                                "USD",      // Will return in USD always, amount in case store subtitutes applicable localization mapping.
                                                 delegate(string response, object cbObject) {

                // Response is a JSON string containing fields appropriate for the target platform. 
		        // When passing this response to Unity's Initialize IAP method, set storeSpecificPaymentsIds to false.
                  JsonData jsonResult = JsonMapper.ToObject(response);
                  List<CloudIapProduct> products = new List<CloudIapProduct>();

                for (int i = 0; i < jsonResult["data"]["productInventory"].Count; ++i)
                {
                    JsonData productData = jsonResult["data"]["productInventory"][i];
                    CloudIapProduct item = new CloudIapProduct();
                    item.productId = productData["itemId"].ToString();
                    item.storeId = item.productId;
                    item.category = productData["category"].ToString();
                    products.Add(item);
                }

                _InitIaps(new CloudResultIapProducts(response, products), succeeded, failed);

            }, delegate(int status, int reasonCode, string jsonError, object cbObject) {
                if(failed != null)
                {
                    failed(new CloudResult(reasonCode, jsonError, jsonError));
                }
	        });
        }

        public static void PurchaseProduct(
            CloudIapProduct product,
            System.Action<CloudIapProduct> succeeded,
            System.Action<CloudResult> failed)
        {
            if(_iapHandler == null)
            {
                if(failed != null)
                {
                    failed(new CloudResult(1000000, "IAPs not initialized", null));
                }
                return;
            }

            _iapHandler.onPurchasedFailed = failed;
            _iapHandler.onProcessPurchase = delegate(CloudIapProduct p) {
                if(succeeded != null)
                {
                    succeeded(p);
                }
            };

            _iapHandler.Purchase(product);
        }

        private static void _InitIaps(CloudResultIapProducts products, System.Action<CloudResultIapProducts> succeeded, System.Action<CloudResult> failed)
        {
            if(_iapHandler != null)
            {
                _iapHandler.Clear();
            }
            else 
            {
                _iapHandler = new IapEventHandler();
            }

        Debug.Log("_InitIaps");
            _iapHandler.onInitialized = succeeded;
            _iapHandler.onInitializedFailed = failed;

            _iapHandler.Init(products);
        }

    }
}
