/*
 * Reads and writes the player's tutorial flags through the API. Find sends an authorized GET and
 * passes the parsed list to its callback. SaveAll serializes a list and sends it with an
 * authorized PUT. Both wrap the list in a private collection object for JSON, and both give
 * HandleRequest a factory that builds the request rather than a finished request.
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
    public class TutorialFlagResource : Resource
    {
        public string type;

        public TutorialFlagResource(string type)
        {
            this.type = type;
        }

        internal static void Find(MonoBehaviour context, Action<List<TutorialFlagResource>> success,
            Action<APIError> failure = null)
        {
            // The token is read inside the factory, so whenever the factory runs it uses the
            // session token current at that moment, not the one from when Find was called.
            CreateRequest createRequest = () =>
            {
                var request = GenerateGetRequest("/player/tutorial-flags");
                request.SetRequestHeader("Authorization", SessionResource.token);
                return request;
            };
            // The plain success slot is null; the list reaches the caller only through the parsing
            // callback passed last.
            HandleRequest(createRequest, context, null, failure, request =>
            {
                // Unity's JsonUtility cannot read a bare top-level array, so the body is parsed as
                // the wrapper and its tutorialFlags field is taken.
                var tutorialFlagResources =
                    JsonUtility.FromJson<TutorialFlagResourceCollection>(request.downloadHandler.text).tutorialFlags;

                success(tutorialFlagResources);
            });
        }

        internal static void SaveAll(List<TutorialFlagResource> tutorialFlagResources, MonoBehaviour context,
            Action success = null, Action<APIError> failure = null)
        {
            // The JSON is built here, outside the factory, so the body holds the list as it was at
            // call time even if the request is built later.
            string data = JsonUtility.ToJson(new TutorialFlagResourceCollection(tutorialFlagResources));
            CreateRequest createRequest = () =>
            {
                var request = GeneratePutRequest("/player/tutorial-flags", data);
                request.SetRequestHeader("Authorization", SessionResource.token);
                return request;
            };
            HandleRequest(createRequest, context, success, failure);
        }

        /// <summary>
        /// The field name tutorialFlags becomes the JSON key on both save and load.
        /// </summary>
        [Serializable]
        private class TutorialFlagResourceCollection
        {
            public List<TutorialFlagResource> tutorialFlags;

            public TutorialFlagResourceCollection(List<TutorialFlagResource> tutorialFlags)
            {
                this.tutorialFlags = tutorialFlags;
            }
        }
    }
}
