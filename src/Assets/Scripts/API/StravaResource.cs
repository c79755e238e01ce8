using System;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    // Linking a Strava account: the game server hands out a temporary identifier for the player,
    // then the player authorizes on the server's Strava page, which stores the access token on the player.
    [Serializable]
    public class StravaResource : Resource
    {
        public string temporaryIdentifier;

        public StravaResource()
        {
        }

        /// <summary>
        /// Asks the server for a temporary identifier tied to the session player. The request
        /// carries the session token, and success receives only that identifier from the parsed
        /// response.
        /// </summary>
        public static void InitPlayer(MonoBehaviour context, Action<string> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => {
                    var request = GeneratePostRequest("/player/strava", "{}");
                    request.SetRequestHeader("Authorization", SessionResource.token);
                    return request;
                }
            );

            HandleRequest(request, context, null, failure, (request) => {
                var strava = JsonUtility.FromJson<StravaResource>(request.downloadHandler.text);
                success(strava.temporaryIdentifier);
            });
        }

        public static string AuthorizeURL(string temporaryIdentifier)
        {
            // Trailing slashes are trimmed so a base URL with or without one yields a single
            // slash. The identifier is escaped because it travels as the state query value.
            return BASE_URL.TrimEnd('/') + "/strava/authorize?state=" + UnityWebRequest.EscapeURL(temporaryIdentifier);
        }
    }
}
