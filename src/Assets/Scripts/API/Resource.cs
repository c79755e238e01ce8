/*
 * Shared plumbing for the API resource classes: a subclass builds its request with the Generate
 * helpers inside a CreateRequest and passes that to HandleRequest, which runs SendRequest as a
 * coroutine on the given MonoBehaviour. SendRequest sends the request and, on an error, turns the
 * response into an APIError through ParseError. When that error is an expired access token and
 * SessionResource holds a refresh token, it renews the session once and sends a freshly built
 * request. On success it calls onResponse if one is given, otherwise success, so at most one of
 * the two runs. SendRequest disposes each request it has handled.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public abstract class Resource
    {
        // The game server's address; read at each call. The host sets it (RAE_SERVER_URL).
        public static string BASE_URL = "http://127.0.0.1:5080";

        protected static UnityWebRequest GenerateGetRequest(string path)
        {
            var request = UnityWebRequest.Get(BASE_URL.TrimEnd('/') + path);
            request.SetRequestHeader("Accept", "application/json");
            return request;
        }

        protected static UnityWebRequest GeneratePostRequest(string path, string json)
        {
            return GenerateJsonRequest(path, "POST", json);
        }

        protected static UnityWebRequest GeneratePutRequest(string path, string json)
        {
            return GenerateJsonRequest(path, "PUT", json);
        }

        private static UnityWebRequest GenerateJsonRequest(string path, string method, string json)
        {
            var request = new UnityWebRequest(BASE_URL.TrimEnd('/') + path, method);
            // A null body is sent as an empty string instead of reaching GetBytes as null.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json ?? String.Empty));
            // The buffer is what lets ParseError and the onResponse callbacks read
            // downloadHandler.text.
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Accept", "application/json");
            return request;
        }

        protected static void HandleRequest(CreateRequest createRequest, MonoBehaviour context, Action success, Action<APIError> failure, Action<UnityWebRequest> onResponse = null)
        {
            // The coroutine runs on context, so if that object is deactivated or destroyed the
            // coroutine stops and no callback runs.
            context.StartCoroutine(SendRequest(createRequest, success, failure, onResponse, true));
        }

        protected static IEnumerator SendRequest(CreateRequest createRequest, Action success, Action<APIError> failure, Action<UnityWebRequest> onResponse, bool mayRefresh)
        {
            var request = createRequest();
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                var error = ParseError(request);
                // The failed request is disposed before any retry, because the retry builds a new
                // one through createRequest.
                request.Dispose();

                // an expired access token is renewed once, then the request is made again
                if (mayRefresh && error.type == APIError.Type.AuthenticationAccessTokenExpired && SessionResource.CanRefresh)
                {
                    var refreshed = false;
                    var refreshError = error;
                    yield return SessionResource.Refresh(() => refreshed = true, (err) => refreshError = err);

                    if (refreshed)
                    {
                        // The retry passes mayRefresh false, so one call refreshes at most once,
                        // and a second expiry goes to failure.
                        yield return SendRequest(createRequest, success, failure, onResponse, false);
                        yield break;
                    }
                    // If the refresh failed, its error is reported instead of the expiry; if the
                    // refresh called neither callback, refreshError still holds the original
                    // error.
                    error = refreshError;
                }

                if (failure != null) failure(error);
                yield break;
            }

            // The finally block disposes the request even when a callback throws.
            try
            {
                if (onResponse != null)
                {
                    onResponse(request);
                }
                else if (success != null)
                {
                    success();
                }
            }
            finally
            {
                request.Dispose();
            }
        }

        private static APIError ParseError(UnityWebRequest request)
        {
            APIError error = null;
            var text = request.downloadHandler != null ? request.downloadHandler.text : null;
            if (!String.IsNullOrEmpty(text))
            {
                try
                {
                    // Malformed JSON makes FromJson throw; the exception is swallowed and a blank
                    // APIError is used instead.
                    error = JsonUtility.FromJson<APIError>(text);
                }
                catch (Exception)
                {
                    error = null;
                }
            }

            if (error == null)
            {
                error = new APIError();
            }
            if (String.IsNullOrEmpty(error.message))
            {
                // When the body carries no message, Unity's own error description for the request
                // fills it.
                error.message = request.error;
            }
            // The status always comes from the response code and overrides any status field in the
            // body.
            error.status = (int) request.responseCode;

            return error;
        }
    }
}
