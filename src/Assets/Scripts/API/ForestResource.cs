/*
 * Loads the forests inside a coordinate rectangle with a GET of /forests that carries no
 * Authorization header. The body's "forests" array is parsed into ForestResource objects for the
 * success callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class ForestResource : Resource
    {
        public int x;
        public int y;

        public ForestResource()
        {
        }

        [Serializable]
        class ForestResourceCollection
        {
            public List<ForestResource> forests;
        }

        /// <summary>
        /// The query is written in minX, minY, maxX, maxY order, so FindAllWithinBounds(0, 4, 1, 3,
        /// ...) requests "/forests?minX=0&amp;minY=1&amp;maxX=4&amp;maxY=3".
        /// </summary>
        public static void FindAllWithinBounds(int minX, int maxX, int minY, int maxY, MonoBehaviour context, Action<List<ForestResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => GenerateGetRequest(String.Format("/forests?minX={0}&minY={1}&maxX={2}&maxY={3}", minX, minY, maxX, maxY))
            );

            HandleRequest(request, context, null, failure, (request) => {
                var forests = JsonUtility.FromJson<ForestResourceCollection>(request.downloadHandler.text).forests;
                success(forests);
            });
        }
    }
}
