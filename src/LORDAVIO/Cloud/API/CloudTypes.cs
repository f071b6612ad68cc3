/*
 * Defines the plain data holders that cloud calls fill and hand to their callbacks: linked account
 * identities, a general result that carries either response data or an error code and message, and
 * subclasses that add parsed currency balances or store products. Success constructors set
 * errorCode to 0 and errorMessage to empty, while error constructors keep the error JSON in
 * jsonData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORDAVIO.Cloud.API {

    public class AccountIdentities
    {
        public bool HasAccount(IAccountService service)
        {
            return HasAccount(service.GetServiceId());
        }

        public bool HasAccount(string accountServiceId)
        {
            // Both sides are lowercased, so a stored "Email" matches a query for "email"; an empty
            // list returns false.
            foreach (string service in this.accountServices)
            {
                if(service.ToLower() == accountServiceId.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        public string profileId;
        public string deviceAnonymousId;
        public string email;
        public List<string> accountServices = new List<string>();
    }

    public class CloudResult
    {
        public int errorCode;
        public string errorMessage;
        public string jsonData;
        public string result;
        public long   resultValue;

        public CloudResult(string json, string resultString = null, long resultNumber = 0)
        {
            errorCode = 0;
            errorMessage = string.Empty;
            jsonData = json;
            // Null and empty both become string.Empty, so result is never null after this
            // constructor.
            if(string.IsNullOrEmpty(resultString))
            {
                result = string.Empty;
            }
            else
            {
                result = resultString;
            }
            resultValue = resultNumber;
        }
        /// <summary>
        /// resultValue keeps its default of 0, and result is empty rather than null.
        /// </summary>
        public CloudResult(int error, string message, string jsonError = null)
        {
            errorCode = error;
            errorMessage = message;
            jsonData = jsonError;
            result = string.Empty;
        }
    }

    public class CloudResultCurrencies : CloudResult
    {
        public CloudResultCurrencies(string json, Dictionary<string, int> crs) : base(json)
        {
            currencies = crs;
        }
        public CloudResultCurrencies(int error, string message, string jsonError = null) : base(error, message, jsonError)
        {

        }
        /// <summary>
        /// The initializer means the error constructor leaves an empty dictionary instead of null;
        /// the success constructor replaces it with the given one.
        /// </summary>
        public Dictionary<string, int> currencies = new Dictionary<string, int>();
    }

    public class CloudResultIapProducts : CloudResult
    {
        public CloudResultIapProducts(string json, List<CloudIapProduct> p) : base (json)
        {
            products = p;
        }
        public CloudResultIapProducts(int error, string message, string jsonError = null) : base(error, message, jsonError)
        {

        }
        /// <summary>
        /// As with currencies, error results expose an empty list rather than null.
        /// </summary>
        public List<CloudIapProduct> products = new List<CloudIapProduct>();
    }

    public class CloudIapProduct
    {
        public string productId;
        public string storeId;
        public string title;
        public string description;
        public string displayPrice;
        public decimal price;       // store native currency type
        public string currency;
        public string category;
    }
}
