/*
 * Checks that the server answers by sending GET /ping, and turns any APIError into a call to the
 * plain failure action.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    public class Connection : Resource
    {
        public static void Test(MonoBehaviour context, Action success, Action failure)
        {
            var request = new CreateRequest(
                () => GenerateGetRequest("/ping")
            );

            // The error is discarded, and failure is called directly, so it must not be null.
            HandleRequest(request, context, success, (err) => { failure(); });
        }
    }
}
