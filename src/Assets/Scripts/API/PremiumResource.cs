/*
 * Carries the player's premium entries, each of which has only a type. Find reads them with an
 * authorised GET of /player/premiums, and SaveAll replaces them all with an authorised PUT.
 * PlayerResource.Fetch runs Find as the last step of its chain, and PlayerResource.SaveChildren
 * runs SaveAll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class PremiumResource : Resource
    {
        public String type;

        public PremiumResource(String type)
        {
            this.type = type;
        }
    
        /// <summary>
        /// JsonUtility reads and writes the list under the key "premiums", so the server's JSON
        /// must use that name.
        /// </summary>
        [Serializable]
        class PremiumResourceCollection
        {
            public List<PremiumResource> premiums;

            public PremiumResourceCollection(List<PremiumResource> premiums)
            {
                this.premiums = premiums;
            }
        }

        /// <summary>
        /// The success callback gets the parsed list. It runs only if the GET succeeds, and any
        /// error goes to failure, which may be null.
        /// </summary>
        internal static void Find(MonoBehaviour context, Action<List<PremiumResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => {
                    var request = GenerateGetRequest("/player/premiums");
                    request.SetRequestHeader("Authorization", SessionResource.token);

                    return request;
                }
            );

            HandleRequest(request, context, null, failure, (request) => {
                var premiums = JsonUtility.FromJson<PremiumResourceCollection>(request.downloadHandler.text).premiums;
                success(premiums);
            });
        }

        internal static void SaveAll(List<PremiumResource> premiumResources, MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The JSON is fixed when SaveAll is called, so entries added to the list later are not
            // sent.
            String data = JsonUtility.ToJson(new PremiumResourceCollection(premiumResources));

            var request = new CreateRequest(
                () => {
                    // The PUT sends the full list, and its Authorization header is read from
                    // SessionResource.token when the lambda runs.
                    var request = GeneratePutRequest("/player/premiums", data);
                    request.SetRequestHeader("Authorization", SessionResource.token);
                    return request;
                }
            );

            HandleRequest(request, context, success, failure);
        }
    }
}
