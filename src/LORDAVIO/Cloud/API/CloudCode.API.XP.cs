/*
 * Holds XP level definitions from the cloud, each pairing a required XP total and level number
 * with a name and rewards; after the error constructor, levels stays the default empty list.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using BrainCloud;

namespace LORDAVIO.Cloud.API
{
    public class CloudResultXPLevels : CloudResult
    {
        public List<CloudXPLevelItem> levels = new List<CloudXPLevelItem>();

        public CloudResultXPLevels(string json, List<CloudXPLevelItem> entries) : base(json)
        {
            levels = entries;
        }

        public CloudResultXPLevels(int error, string message, string jsonError = null) : base(error, message, jsonError)
        {
        }
    }

    public class CloudXPLevelItem
    {
        public int xpRequired = 0;
        public int level = 0;
        public string name = null;
        public CloudResultCurrencies rewards = null;
    }
}
