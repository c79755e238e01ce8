/*
 * Loads whatever stands on each hex inside a rectangle of map coordinates and hands the parsed
 * list to the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    // Whatever stands on a hex: a castle or a forest (the other one is null).
    [Serializable]
    public class ThingOnHexResource : Resource
    {
        public CastleResource castle;
        public ForestResource forest;

        public ThingOnHexResource()
        {
        }

        [Serializable]
        class ThingOnHexResourceCollection
        {
            public List<ThingOnHexResource> thingsOnHexes;
        }

        public static void FindAllWithinBounds(int minX, int maxX, int minY, int maxY, MonoBehaviour context, Action<List<ThingOnHexResource>> success, Action<APIError> failure = null)
        {
            // The format arguments follow the placeholders, not the parameter order: minX -5, maxX
            // 5, minY 0, maxY 10 give ?minX=-5&minY=0&maxX=5&maxY=10. No Authorization header is
            // added.
            var request = new CreateRequest(
                () => GenerateGetRequest(String.Format("/things-on-hexes?minX={0}&minY={1}&maxX={2}&maxY={3}", minX, minY, maxX, maxY))
            );

            HandleRequest(request, context, null, failure, (request) => {
                // The wrapper class lets JsonUtility read the thingsOnHexes array from the
                // response object.
                var thingsOnHexes = JsonUtility.FromJson<ThingOnHexResourceCollection>(request.downloadHandler.text).thingsOnHexes;
                success(thingsOnHexes);
            });
        }
    }
}
