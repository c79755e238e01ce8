/*
 * Loads and stores map hexes. Find fetches every hex inside a coordinate rectangle from /hexes,
 * and Save posts one hex to the same path. Both requests are sent without an Authorization header.
 * The hex geometry is held as lists of ints and Vector2 values, which JsonUtility serializes field
 * by field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class HexResource : Resource
    {
        public int x;
        public int y;
        /// <summary>
        /// Each optional list left out of the constructor stays null, and waterCoverage defaults to
        /// 0.
        /// </summary>
        public List<int> roadTris;
        public List<Vector2> roadVertices;
        public List<int> waterTris;
        public List<Vector2> waterVertices;
        public float waterCoverage;

        public HexResource(int x, int y, List<int> roadTris = null, List<Vector2> roadVertices = null, List<int> waterTris = null, List<Vector2> waterVertices = null, float waterCoverage = 0.0f)
        {
            this.x = x;
            this.y = y;
            this.roadTris = roadTris;
            this.roadVertices = roadVertices;
            this.waterTris = waterTris;
            this.waterVertices = waterVertices;
            this.waterCoverage = waterCoverage;
        }

        /// <summary>
        /// JsonUtility needs a top-level object, so the response must hold the hexes under a key
        /// named "hexes".
        /// </summary>
        [Serializable]
        class HexResourceCollection
        {
            public List<HexResource> hexes;
        }

        /// <summary>
        /// The format writes minX, minY, maxX, maxY in that order. Find(2, 6, 0, 4, ...) requests
        /// "/hexes?minX=2&amp;minY=0&amp;maxX=6&amp;maxY=4".
        /// </summary>
        public static void Find(int minX, int maxX, int minY, int maxY, MonoBehaviour context, Action<List<HexResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => GenerateGetRequest(String.Format("/hexes?minX={0}&minY={1}&maxX={2}&maxY={3}", minX, minY, maxX, maxY))
            );

            HandleRequest(request, context, null, failure, (request) => {
                var hexes = JsonUtility.FromJson<HexResourceCollection>(request.downloadHandler.text).hexes;
                success(hexes);
            });
        }

        public void Save(MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The whole hex, geometry lists included, is serialized when Save is called. Later
            // changes to this object are not sent.
            String data = JsonUtility.ToJson(this);

            var request = new CreateRequest(
                () => GeneratePostRequest("/hexes", data)
            );

            HandleRequest(request, context, success, failure);
        }
    }
}
