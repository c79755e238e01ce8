/*
 * Sends one Google Play purchase to the server. Save serializes all six public fields of this
 * object with JsonUtility and posts them to /player/google-play/purchases, authorised by the
 * session token.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class GooglePlayPurchaseResource : Resource
    {
        public string packageName;
        public string productId;
        public string token;
        /// <summary>
        /// JsonUtility writes cost as a JSON number, and timestamp is sent as it stands, a string.
        /// </summary>
        public float cost;
        public string currency;
        public string timestamp;

        public GooglePlayPurchaseResource(string packageName, string productId, string token, float cost, string currency, string timestamp)
        {
            this.packageName = packageName;
            this.productId = productId;
            this.token = token;
            this.cost = cost;
            this.currency = currency;
            this.timestamp = timestamp;
        }

        public void Save(MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The body is captured when Save is called, so later changes to this object's fields
            // are not sent.
            String data = JsonUtility.ToJson(this);

            var request = new CreateRequest(
                () => {
                    var request = GeneratePostRequest("/player/google-play/purchases", data);
                    // The token is read when the request lambda runs.
                    request.SetRequestHeader("Authorization", SessionResource.token);
                    return request;
                }
            );

            HandleRequest(request, context, success, failure);
        }
    }
}
