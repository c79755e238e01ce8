using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PRISAREN.OSMMesh
{

    /// <summary>
    /// One queued tile fetch. It stays in the queue until its coroutine removes it.
    /// </summary>
    public class OSMHexMeshesServerRequest
    {

        public int zoom;
        public int x;
        public int y;

        public OSMServer.OSMSuccessCallback success;
        public OSMServer.OSMFailureCallback failure;
    
    }

    /// <summary>
    /// Scene-persistent singleton that runs at most one tile request at a time and keeps the last
    /// CACHE_LIMIT responses in memory.
    /// </summary>
    public class OSMServer : PRISARENMonoBehaviour
    {

        public delegate void OSMSuccessCallback(byte[] bytes);
        public delegate void OSMFailureCallback(string error);

        /// <summary>
        /// Eviction follows insertion order only. A cache hit does not make an entry newer.
        /// </summary>
        private const int CACHE_LIMIT = 10;
        // Vector tile service: base address (the host sets it from RAE_TILE_URL) and API key.
        public static string tileUrl = "http://127.0.0.1:5081/data/v3/";
        /// <summary>
        /// Sent as a query parameter. The error log cuts the URL at '?' so the key is not printed.
        /// </summary>
        public static string tileKey = "YOUR_API_KEY";
        public static OSMServer _instance;

        private bool requestInProgress;
        private Dictionary<string, byte[]> cached = new Dictionary<string, byte[]>();
        private List<string> cachedKeys = new List<string>();
        private List<OSMHexMeshesServerRequest> hexMeshesServerRequestQueue = new List<OSMHexMeshesServerRequest>();

        /// <summary>
        /// The first access creates the GameObject, so it must happen on Unity's main thread.
        /// </summary>
        public static OSMServer instance
        {
            get
            {

                // If instance is null, create an OSMServer
                if (_instance == null)
                {

                    // Create gameobject on scene
                    _instance = (new GameObject("OSMServer")).AddComponent<OSMServer>();

                    // Say not to get rid of it when loading another scene
                    DontDestroyOnLoad(_instance.gameObject);

                }

                return _instance;

            }
        }

        /// <summary>
        /// Starts at most one request per frame, and only when none is running. A random queued
        /// entry is chosen, so callbacks do not follow request order.
        /// </summary>
        private void Update()
        {
            if (hexMeshesServerRequestQueue.Count > 0 && !requestInProgress)
            {
                DoRequest(hexMeshesServerRequestQueue[UnityEngine.Random.Range(0, hexMeshesServerRequestQueue.Count)]);
            }
        }

        /// <summary>
        /// Only enqueues. Callbacks run later on the main thread. Duplicate requests are not
        /// merged, but a repeat is answered from the cache while the entry lasts.
        /// </summary>
        public static void Request(int zoom, int x, int y, OSMServer.OSMSuccessCallback success, OSMServer.OSMFailureCallback failure)
        {

            // Create request
            OSMHexMeshesServerRequest request = new OSMHexMeshesServerRequest();
            request.zoom = zoom;
            request.x = x;
            request.y = y;
            request.success = success;
            request.failure = failure;

            // Add it to the queue
            instance.hexMeshesServerRequestQueue.Add(request);

        }

        /// <summary>
        /// The flag is set before starting because a cache hit finishes inside StartCoroutine and
        /// clears it before that call returns.
        /// </summary>
        private void DoRequest(OSMHexMeshesServerRequest request)
        {

            // Increment requests count
            requestInProgress = true;

            // Actual coroutine stuff
            instance.StartCoroutine(instance.RequestCoroutine(request));

        }

        /// <summary>
        /// Every path has to clear requestInProgress and remove the request. Otherwise Update never
        /// starts another request, or keeps picking the same one.
        /// </summary>
        private IEnumerator RequestCoroutine(OSMHexMeshesServerRequest request)
        {

            // Variable shortcuts
            int zoom = request.zoom;
            int x = request.x;
            int y = request.y;
            OSMServer.OSMSuccessCallback success = request.success;
            OSMServer.OSMFailureCallback failure = request.failure;

            // Form key
            string key = zoom + "," + x + "," + y;

            // If we can find in cache
            if (cached.ContainsKey(key))
            {

                // Call success method
                success(cached[key]);

                // Increment requests count
                requestInProgress = false;

                // Remove from queue
                instance.hexMeshesServerRequestQueue.Remove(request);

                // Done
                yield break;

            }

            // URL
            string urlString = tileUrl + zoom + "/" + x + "/" + y + ".pbf.pict?key=" + tileKey;

            // Make request
            using WWW www = new WWW(urlString);

            // Wait for it
            yield return www;

            // Get headers
            if (www.responseHeaders.ContainsKey("STATUS"))
            {

                // Parse status line
                int status = ParseResponseCode(www.responseHeaders["STATUS"]);
                // Any non-2xx status, including 0 from an unparseable line, calls failure with
                // null instead of an error text.
                if (status >= 200 && status < 300)
                {

                    // Save in cache
                    cached[key] = www.bytes;
                    // The entry is added before eviction, so the cache briefly holds CACHE_LIMIT +
                    // 1 entries. One removal per insert keeps it at CACHE_LIMIT.
                    cachedKeys.Add(key);

                    // Call success method
                    success(cached[key]);

                    // Remove cached ones
                    if (cachedKeys.Count > CACHE_LIMIT)
                    {
                        string firstKey = cachedKeys[0];
                        cached.Remove(firstKey);
                        cachedKeys.RemoveAt(0);
                    }

                    // Remove from queue
                    instance.hexMeshesServerRequestQueue.Remove(request);

                    // Done
                    requestInProgress = false;

                }

                else
                {

                    // Report to console
                    Debug.LogError(status + " from OSM request:\n" + urlString.Split('?')[0]);

                    // Call failure method
                    failure(null);

                    // Remove from queue
                    instance.hexMeshesServerRequestQueue.Remove(request);

                    // Done
                    requestInProgress = false;

                }

            }

            else
            {

                // Call failure method
                failure(www.error);

                // Remove from queue
                instance.hexMeshesServerRequestQueue.Remove(request);

                // Done
                requestInProgress = false;

            }

        }

        /// <summary>
        /// The code is the second space-separated field. For example, "HTTP/1.1 404 Not Found"
        /// gives 404, and a non-numeric field gives 0.
        /// </summary>
        private static int ParseResponseCode(string statusLine)
        {

            // Default value
            int result = 0;

            // Split sections
            string[] sections = statusLine.Split(' ');

            // Parse int
            Int32.TryParse(sections[1], out result);

            // Done
            return result;

        }

    }

}
