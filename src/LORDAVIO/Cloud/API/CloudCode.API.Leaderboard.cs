/*
 * Holds the outcome of a leaderboard request: the success constructor stores the raw JSON, parsed
 * entries and a time-before-reset value, while the error constructor hands the code and message to
 * CloudResult.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using BrainCloud;

namespace LORDAVIO.Cloud.API
{
    public class CloudResultLeaderboard : CloudResult
    {
        public List<CloudLeaderboardItem> leaderboard = new List<CloudLeaderboardItem>();
        private long timeBeforeReset = 0;

        public CloudResultLeaderboard(string json, List<CloudLeaderboardItem> entries, long tbr) : base(json)
        {
            // The caller's list replaces the default empty one as given, so passing null leaves
            // leaderboard null.
            leaderboard = entries;
            timeBeforeReset = tbr;
        }

        public CloudResultLeaderboard(int error, string message, string jsonError = null) : base(error, message, jsonError)
        {
        }
    }

    public class CloudLeaderboardItem
    {
        public string owner = null;
        public long score = 0;
        public int rank = 0;
        public string name = null;
        public string data = null;
    }
}
