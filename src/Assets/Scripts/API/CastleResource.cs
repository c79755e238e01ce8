/*
 * Wraps the server's castle endpoints: it fetches one castle by coordinates, the signed-in
 * player's castles, or the castles inside a rectangle, and it posts a capture. Every call builds
 * its UnityWebRequest inside a CreateRequest lambda and passes it to HandleRequest. Successful
 * bodies are parsed with JsonUtility through small wrapper classes, and the results go to the
 * caller's callbacks. CompareAndFindAllForPlayer combines the player list with single-castle
 * lookups and returns the list as CastleModel objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class CastleResource : Resource
    {
        /// <summary>
        /// The coordinates fill the /castle/{x}/{y} paths, and they are compared through
        /// HexModel.Key when saved castles are matched against remote ones.
        /// </summary>
        public int x;
        public int y;
        public string ownerUsername;
        /// <summary>
        /// This value is copied into CastleModel.lastCaptureDate by ToCastleModel.
        /// </summary>
        public long lastCaptureTimestamp;

        public CastleResource(int x, int y, string ownerUsername)
        {
            this.x = x;
            this.y = y;
            this.ownerUsername = ownerUsername;
        }

        /// <summary>
        /// JsonUtility needs a top-level object and matches fields by name, so the response must
        /// carry the castle under a key named exactly "castle".
        /// </summary>
        [Serializable]
        class CastleResourceWrapper
        {
            public CastleResource castle;
        }

        /// <summary>
        /// This endpoint is requested without an Authorization header, and success receives the
        /// castle parsed from the response body.
        /// </summary>
        public static void Find(int x, int y, MonoBehaviour context, Action<CastleResource> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => GenerateGetRequest(String.Format("/castle/{0}/{1}", x, y))
            );

            // The success slot is null because the result comes through the response lambda, which
            // reads the downloaded text.
            HandleRequest(request, context, null, failure, (request) => {
                var castle = JsonUtility.FromJson<CastleResourceWrapper>(request.downloadHandler.text).castle;
                success(castle);
            });
        }

        [Serializable]
        class CastleResourceCollection
        {
            public List<CastleResource> castles;
        }

        public static void FindAllForPlayer(MonoBehaviour context, Action<List<CastleResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => {
                    var request = GenerateGetRequest("/player/castles");
                    // The session token is read when the lambda runs, not when FindAllForPlayer is
                    // called.
                    request.SetRequestHeader("Authorization", SessionResource.token);

                    return request;
                }
            );

            HandleRequest(request, context, null, failure, (request) => {
                var castles = JsonUtility.FromJson<CastleResourceCollection>(request.downloadHandler.text).castles;
                success(castles);
            });
        }

        /// <summary>
        /// Returns the player's remote castles as models, with ownerName set to the given name. Any
        /// saved castle that the player list lacks is then looked up on its own and added to the
        /// result. The first call's failure goes to failure, but a failed single lookup only drops
        /// that castle.
        /// </summary>
        public static void CompareAndFindAllForPlayer(MonoBehaviour context, string ownerName, List<CastleModel> savedCastles, Action<List<CastleModel>> success, Action<APIError> failure = null)
        {
            FindAllForPlayer(context, (castles) => {
                var remoteCastles = castles.Select(c => {
                    var model = c.ToCastleModel();
                    model.ownerName = ownerName;
                    return model;
                }).ToList();
                var castlesToFind = new List<CastleModel>();

                foreach (var savedCastle in savedCastles)
                {
                    // Saved and remote castles are matched by their HexModel.Key of x and y. Other
                    // fields play no part in the match.
                    var savedHexKey = HexModel.Key(savedCastle.x, savedCastle.y);

                    if (remoteCastles.Find(c => HexModel.Key(c.x, c.y) == savedHexKey) == null)
                    {
                        castlesToFind.Add(savedCastle);
                    }
                }

                // The counter of outstanding lookups is shared by every onDone call. With 3 saved
                // castles and 1 of them missing remotely, it starts at 1, and the single lookup's
                // reply brings it to 0, which calls success.
                int itemsToFind = castlesToFind.Count;

                Action onDone = () => {
                    itemsToFind--;

                    if (itemsToFind <= 0) success(remoteCastles);
                };

                // When nothing is missing, onDone is called directly: 0 drops to -1, which passes
                // the <= 0 test, so success still runs once.
                if (castlesToFind.Count == 0)
                {
                    onDone();
                } 
                else 
                {
                    foreach (var castleToFind in castlesToFind)
                    {
                        // Each lookup ends in onDone whether it succeeds or fails, so the count
                        // always reaches zero once every reply has arrived.
                        CastleResource.Find(
                            castleToFind.x, castleToFind.y, context, 
                            success: (castleResource) => { 
                                // A castle added here keeps the ownerUsername from its own
                                // response as ownerName. The ownerName parameter is not applied to
                                // it.
                                remoteCastles.Add(castleResource.ToCastleModel());
                                onDone();
                            },
                            failure: (error) => { onDone(); }
                        );
                    }
                }
            }, failure);
        }

        /// <summary>
        /// The format indices reorder the arguments: FindAllWithinBounds(1, 5, 2, 8, ...) requests
        /// "/castles?minX=1&amp;minY=2&amp;maxX=5&amp;maxY=8".
        /// </summary>
        public static void FindAllWithinBounds(int minX, int maxX, int minY, int maxY, MonoBehaviour context, Action<List<CastleResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => GenerateGetRequest(String.Format("/castles?minX={0}&minY={1}&maxX={2}&maxY={3}", minX, minY, maxX, maxY))
            );

            HandleRequest(request, context, null, failure, (request) => {
                var castles = JsonUtility.FromJson<CastleResourceCollection>(request.downloadHandler.text).castles;
                success(castles);
            });
        }

        public static void Capture(int x, int y, MonoBehaviour context, Action success = null, Action<APIError> failure = null )
        {
            // A temporary instance carries x and y into the instance Capture. Its empty owner name
            // is never sent.
            new CastleResource(x, y, String.Empty).Capture(context, success, failure);
        }

        public void Capture(MonoBehaviour context, Action success = null, Action<APIError> failure = null )
        {
            var request = new CreateRequest(() => {
                // The capture is a POST with the empty JSON object "{}" as its body, authorised by
                // the session token.
                var request = GeneratePostRequest(String.Format("/castle/{0}/{1}/captures", x, y), "{}");
                request.SetRequestHeader("Authorization", SessionResource.token);
                return request;
            });

            HandleRequest(request, context, success, failure);
        }

        public CastleModel ToCastleModel()
        {
            // The id joins the coordinates with an underscore, so x=3 and y=-2 give "3_-2".
            return new CastleModel
            {
                id = String.Concat(x, "_", y), 
                x = x, 
                y = y,
                lastCaptureDate = lastCaptureTimestamp,
                ownerName = ownerUsername
            };
        }
    }
}
