/*
 * Carries the player's districts to and from the server. It reads them with an authorised GET of
 * /player/districts and replaces them all with an authorised PUT of the whole list.
 * PlayerResource.Fetch and PlayerResource.SaveChildren call these internal methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class DistrictResource : Resource
    {
        public String type;
        public int workers;
        public long lastLoopDate;
        /// <summary>
        /// Each district is serialized by JsonUtility with these four public fields as its JSON
        /// keys.
        /// </summary>
        public Boolean automated;

        public DistrictResource(String type, int workers, long lastLoopDate, Boolean automated)
        {
            this.type = type;
            this.workers = workers;
            this.lastLoopDate = lastLoopDate;
            this.automated = automated;
        }

        /// <summary>
        /// The wrapper's field name "districts" is the JSON key that is both read from and written
        /// to the server.
        /// </summary>
        [Serializable]
        class DistrictResourceCollection
        {
            public List<DistrictResource> districts;

            public DistrictResourceCollection(List<DistrictResource> districts)
            {
                this.districts = districts;
            }
        }

        /// <summary>
        /// On success, the callback gets the list parsed from the body's "districts" array.
        /// </summary>
        internal static void Find(MonoBehaviour context, Action<List<DistrictResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => {
                    var request = GenerateGetRequest("/player/districts");
                    request.SetRequestHeader("Authorization", SessionResource.token);

                    return request;
                }
            );

            HandleRequest(request, context, null, failure, (request) => {
                var districts = JsonUtility.FromJson<DistrictResourceCollection>(request.downloadHandler.text).districts;
                success(districts);
            });
        }

        internal static void SaveAll(List<DistrictResource> districtResources, MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The list is serialized when SaveAll is called, so changes made to it afterwards do
            // not reach the request.
            String data = JsonUtility.ToJson(new DistrictResourceCollection(districtResources));

            var request = new CreateRequest(
                () => {
                    // The PUT sends the full list in one body rather than one request per
                    // district.
                    var request = GeneratePutRequest("/player/districts", data);
                    request.SetRequestHeader("Authorization", SessionResource.token);
                    return request;
                }
            );

            HandleRequest(request, context, success, failure);
        }
    }
}
