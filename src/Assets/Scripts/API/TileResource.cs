/*
 * A serializable map tile, keyed by x, y and zoom, that holds road and water triangle data plus
 * place names, locations and sizes. Find fetches a tile from the API and Save posts one back as
 * JSON. Both pass a request-building delegate to the inherited HandleRequest, with the caller's
 * MonoBehaviour as context.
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
    public class TileResource : Resource
    {
        /// <summary>
        /// JsonUtility maps these public fields by name, so renaming one changes the JSON keys that
        /// are sent and expected.
        /// </summary>
        public int x;
        public int y;
        public int zoom;

        public List<int> roadTris;
        public List<Vector2> roadVertices;

        public List<int> waterTris;
        public List<Vector2> waterVertices;

        public List<string> placeNames;
        public List<Vector2> placeLocations;
        public List<float> placeSizes;

        /// <summary>
        /// Every list defaults to null, so a tile built from coordinates alone carries no geometry
        /// or places.
        /// </summary>
        public TileResource(
            int x, int y, int zoom,
            List<int> roadTris = null, List<Vector2> roadVertices = null,
            List<int> waterTris = null, List<Vector2> waterVertices = null,
            List<string> placeNames = null, List<Vector2> placeLocations = null, List<float> placeSizes = null)
        {
            this.x = x;
            this.y = y;
            this.zoom = zoom;
            this.roadTris = roadTris;
            this.roadVertices = roadVertices;
            this.waterTris = waterTris;
            this.waterVertices = waterVertices;
            this.placeNames = placeNames;
            this.placeLocations = placeLocations;
            this.placeSizes = placeSizes;
        }

        public static void Find(int x, int y, int zoom, MonoBehaviour context, Action<TileResource> success,
            Action<APIError> failure = null)
        {
            CreateRequest createRequest = () => GenerateGetRequest($"/tile?x={x}&y={y}&zoom={zoom}");
            // Success is passed as null because the response must be parsed first; the last
            // callback unwraps the tile and hands it to success.
            HandleRequest(createRequest, context, null, failure, request =>
            {
                var tileResourceCollection = JsonUtility.FromJson<TileResourceCollection>(request.downloadHandler.text);
                success(tileResourceCollection.tile);
            });
        }

        public void Save(MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The JSON is built here, before the delegate runs, so later edits to this tile never
            // reach the posted data.
            string data = JsonUtility.ToJson(this);
            CreateRequest createRequest = () => GeneratePostRequest("/tiles", data);
            HandleRequest(createRequest, context, success, failure);
        }

        /// <summary>
        /// Matches a response of the form {"tile": {...}}; FromJson fills the tile field by
        /// matching that key.
        /// </summary>
        [Serializable]
        private class TileResourceCollection
        {
            public TileResource tile;
        }
    }
}
