/*
 * Holds the player's single session, an access token and refresh token pair, in a static field
 * that other resources read through token. Login posts the credentials and stores the returned
 * pair. Refresh is started by Resource.SendRequest only when CanRefresh is true, and it swaps in a
 * new pair. Logout drops the session.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class SessionResource : Resource
    {
        public string accessToken;
        public string refreshToken;

        /// <summary>
        /// The field is null when logged out; SetSession can also restore a session that was saved
        /// earlier.
        /// </summary>
        private static SessionResource session;

        public static string token
        {
            get { return session != null ? session.accessToken : null; }
        }

        public static bool LoggedIn
        {
            get { return session != null && !String.IsNullOrEmpty(session.accessToken); }
        }

        internal static bool CanRefresh
        {
            get { return session != null && !String.IsNullOrEmpty(session.refreshToken); }
        }

        public SessionResource()
        {
        }

        public static void Login(string email, string password, MonoBehaviour context, Action success, Action<APIError> failure = null)
        {
            // The body is built by hand: JsonEscape escapes backslashes and quotes, so a password
            // a"b is sent as a\"b.
            var request = new CreateRequest(
                () => GeneratePostRequest("/sessions", "{\"email\": \"" + JsonEscape(email) + "\", \"password\": \"" + JsonEscape(password) + "\"}")
            );

            HandleRequest(request, context, null, failure, (response) => {
                SetSession(JsonUtility.FromJson<SessionResource>(response.downloadHandler.text));
                if (success != null) success();
            });
        }

        internal static IEnumerator Refresh(Action success, Action<APIError> failure)
        {
            // This reads session.refreshToken directly, so CanRefresh must be true before the
            // call.
            var data = "{\"refreshToken\": \"" + JsonEscape(session.refreshToken) + "\"}";

            // mayRefresh is false, so an expired refresh cannot start another refresh. SendRequest
            // yields the returned enumerator and waits for it.
            return SendRequest(() => GeneratePostRequest("/sessions/refresh", data), null, failure, (response) => {
                SetSession(JsonUtility.FromJson<SessionResource>(response.downloadHandler.text));
                success();
            }, false);
        }

        public static void Logout()
        {
            session = null;
        }

        public static SessionResource GetSession()
        {
            return session;
        }

        public static void SetSession(SessionResource savedSession)
        {
            session = savedSession;
        }

        private static string JsonEscape(string value)
        {
            // A null value becomes an empty JSON string.
            if (value == null) return String.Empty;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
