/*
 * Wraps a string-to-string dictionary from a cloud call; success replaces the default empty
 * dictionary with the caller's, while error leaves it empty.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using BrainCloud;

namespace LORDAVIO.Cloud.API
{
    public class CloudResultKeyPairs : CloudResult
    {
        public Dictionary<string, string> keyPairs = new Dictionary<string, string>();

        public CloudResultKeyPairs(string json, Dictionary<string, string> kps) : base(json)
        {
            keyPairs = kps;
        }

        public CloudResultKeyPairs(int error, string message, string jsonError = null) : base(error, message, jsonError)
        {
        }
    }
}
