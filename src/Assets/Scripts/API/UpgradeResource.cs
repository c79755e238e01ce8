/*
 * Fetches and stores the player's upgrades through the API, in the same way as the tutorial flags.
 * Find sends an authorized GET, unwraps the JSON collection and calls success with the list.
 * SaveAll wraps the given list, serializes it and sends an authorized PUT. Request creation is
 * deferred to a factory that HandleRequest invokes.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

#endregion

namespace PRISAREN.API
{
    [Serializable]
    public class UpgradeResource : Resource
    {
        public string type;

        public UpgradeResource(string type)
        {
            this.type = type;
        }

        internal static void Find(MonoBehaviour context, Action<List<UpgradeResource>> success,
            Action<APIError> failure = null)
        {
            // The session token is read when the factory runs, not when Find is called.
            CreateRequest createRequest = () =>
            {
                var request = GenerateGetRequest("/player/upgrades");
                request.SetRequestHeader("Authorization", SessionResource.token);
                return request;
            };
            HandleRequest(createRequest, context, null, failure, request =>
            {
                // The response must be an object with an upgrades array, because JsonUtility will
                // not parse a top-level list.
                var upgradeResources =
                    JsonUtility.FromJson<UpgradeResourceCollection>(request.downloadHandler.text).upgrades;

                success(upgradeResources);
            });
        }

        internal static void SaveAll(List<UpgradeResource> upgradeResources, MonoBehaviour context,
            Action success = null, Action<APIError> failure = null)
        {
            // The list is serialized once, here, so later changes to the caller's list do not
            // reach this request.
            string data = JsonUtility.ToJson(new UpgradeResourceCollection(upgradeResources));
            CreateRequest createRequest = () =>
            {
                var request = GeneratePutRequest("/player/upgrades", data);
                request.SetRequestHeader("Authorization", SessionResource.token);
                return request;
            };
            HandleRequest(createRequest, context, success, failure);
        }

        /// <summary>
        /// Wrapper that lets JsonUtility handle the list; its field name is the JSON key.
        /// </summary>
        [Serializable]
        private class UpgradeResourceCollection
        {
            public List<UpgradeResource> upgrades;

            public UpgradeResourceCollection(List<UpgradeResource> upgrades)
            {
                this.upgrades = upgrades;
            }
        }
    }
}
