/*
 * Carries the player's own hex records, which hold a building type, a district type and capture
 * points per coordinate. Find reads them with an authorised GET of /player/player-hexes, and
 * SaveAll replaces them all with an authorised PUT. PlayerResource.Fetch and
 * PlayerResource.SaveChildren use both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class PlayerHexResource : Resource
    {
        public int x;
        public int y;
        public string buildingType;
        public string districtType;
        /// <summary>
        /// These fields are serialized under their own names, so the server's JSON keys must be the
        /// same.
        /// </summary>
        public int capturePoints;

        public PlayerHexResource(int x, int y, String buildingType, String districtType, int capturePoints)
        {
            this.x = x;
            this.y = y;
            this.buildingType = buildingType;
            this.districtType = districtType;
            this.capturePoints = capturePoints;
        }

        /// <summary>
        /// The wrapper serves both directions: its "playerHexes" field is the key read by Find and
        /// written by SaveAll.
        /// </summary>
        [Serializable]
        class PlayerHexResourceCollection
        {
            public List<PlayerHexResource> playerHexes;

            public PlayerHexResourceCollection(List<PlayerHexResource> playerHexes)
            {
                this.playerHexes = playerHexes;
            }
        }

        /// <summary>
        /// The success callback receives the list from the response's "playerHexes" array.
        /// </summary>
        internal static void Find(MonoBehaviour context, Action<List<PlayerHexResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => { 
                    var request = GenerateGetRequest("/player/player-hexes");
                    request.SetRequestHeader("Authorization", SessionResource.token);

                    return request;
                }
            );

            HandleRequest(request, context, null, failure, (request) => {
                var playerHexes = JsonUtility.FromJson<PlayerHexResourceCollection>(request.downloadHandler.text).playerHexes;
                success(playerHexes);
            });
        }

        internal static void SaveAll(List<PlayerHexResource> playerHexResources, MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The list is serialized at call time. Records added or changed after SaveAll returns
            // are not part of this PUT.
            String data = JsonUtility.ToJson(new PlayerHexResourceCollection(playerHexResources));

            var request = new CreateRequest(
                () => {
                    // The PUT carries the complete list in one body.
                    var request = GeneratePutRequest("/player/player-hexes", data);
                    request.SetRequestHeader("Authorization", SessionResource.token);
                    return request;
                }
            );

            HandleRequest(request, context, success, failure);
        }
    }
}
