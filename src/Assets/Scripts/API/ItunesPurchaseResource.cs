/*
 * Sends one iTunes purchase to the server. Save serializes the receipt, cost, currency and
 * timestamp with JsonUtility and posts them to /player/itunes/purchases with the session token in
 * the Authorization header.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class ItunesPurchaseResource : Resource
    {
        public string receipt;
        public float cost;
        public string currency;
        public string timestamp;

        public ItunesPurchaseResource(string receipt, float cost, string currency, string timestamp)
        {
            this.receipt = receipt;
            this.cost = cost;
            this.currency = currency;
            this.timestamp = timestamp;
        }

        public void Save(MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The JSON is built once when Save runs, before the request lambda exists, so later
            // edits to the fields are not sent.
            String data = JsonUtility.ToJson(this);

            var request = new CreateRequest(
                () => {
                    var request = GeneratePostRequest("/player/itunes/purchases", data);
                    // The token is read each time the lambda builds the request.
                    request.SetRequestHeader("Authorization", SessionResource.token);
                    return request;
                }
            );

            HandleRequest(request, context, success, failure);
        }
    }
}
