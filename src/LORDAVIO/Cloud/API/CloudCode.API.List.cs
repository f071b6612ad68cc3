/*
 * Carries a list of strings from a cloud call; after the error constructor, resultList stays null
 * rather than empty.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using BrainCloud;

namespace LORDAVIO.Cloud.API
{
    public class CloudResultList : CloudResult
    {
        public List<string> resultList;

        public CloudResultList(string json, List<string> results) : base(json)
        {
            resultList = results;
        }

        public CloudResultList(int error, string message, string jsonError = null) : base(error, message, jsonError)
        {
        }
    }
}
