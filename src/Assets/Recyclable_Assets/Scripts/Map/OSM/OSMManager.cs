/*
 * Builds map meshes from OSM tiles through a shared request queue. Each frame, Update answers
 * queued requests whose tile is already cached, and then starts at most one new tile generation,
 * picked at random. GenerateTileMesh packages one uncached tile into a saved TileResource.
 * GenerateHexMesh uses the GetTiles coroutine to collect every zoom-12 tile under a hex's bounding
 * box, cuts each tile's water and road meshes to the hex outline, merges them and saves a
 * HexResource. Cached tiles are held in a dictionary and a key list that orders them for eviction.
 */
using PRISAREN.OSMMesh;
using PRISAREN.API;
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OSMManager : BaseManager
{

    private GameObject mapParent;
    /// <summary>
    /// Number of tiles being generated. It rises when DoTileRequest starts and falls in the success
    /// callback, the failure callback or on an immediate cache hit.
    /// </summary>
    private int tileRequestsInProgress;
    /// <summary>
    /// Caps how many queue entries Update checks for cache hits per frame, counting hits and misses
    /// alike. The test comes after the increment, so 21 entries are checked before the break.
    /// </summary>
    private int maxHexesToDoPerUpdate = 20;
    private List<OSMTileRequest> tileRequestQueue = new List<OSMTileRequest>();
    /// <summary>
    /// With a limit of 1, Update starts a new tile only when no other generation is running, so
    /// tiles are built one at a time.
    /// </summary>
    private int maxTileRequestsInProgress = 1;
    /// <summary>
    /// Tiles keyed by "zoom,x,y". Only requests made with the cache flag set are stored here.
    /// </summary>
    private Dictionary<string, OSMGeneratorTile> cachedTiles = new Dictionary<string, OSMGeneratorTile>();
    /// <summary>
    /// Eviction order for cachedTiles. A key moves to the end when its tile is stored again, and
    /// reading from the cache never reorders it.
    /// </summary>
    private List<string> cachedTileKeys = new List<string>();
    private int maxCachedTiles = 16;

    #region BaseManager implementation

    /// <summary>
    /// Must finish before hex meshes are requested, because GenerateHexMesh relies on HexGridMath.
    /// onInit is called synchronously once setup is done.
    /// </summary>
    public override void Init(Action onInit)
    {

        // Create a parent for the OSM map
        mapParent = new GameObject();
        mapParent.name = "OSMGenerator";
        mapParent.transform.localScale = new Vector3(100000, 100000, 1);
        mapParent.transform.position = new Vector3(0, 0, 999999);

        // Initialize hex grid math
        HexGridMath.Initialize();

        // Done
        onInit();

    }

    /// <summary>
    /// Works in two steps each frame. It first answers queued requests whose tiles are cached, then
    /// starts one more request through DoTileRequest if capacity allows.
    /// </summary>
    public override void Update()
    {

        // Look through requests in queue
        List<OSMTileRequest> doneRequests = new List<OSMTileRequest>();
        int _hexesDone = 0;
        // This lookup ignores each request's cache flag, so a request from GenerateTileMesh can
        // also be answered with a tile cached by another request.
        foreach (OSMTileRequest request in tileRequestQueue)
        {

            // Variable shortcuts
            int zoom = request.zoom;
            int x = request.x;
            int y = request.y;
            Action<OSMGeneratorTile> completion = request.completion;

            // Form key
            string key = zoom + "," + x + "," + y;

            // Check if it's in the cache
            if (cachedTiles.ContainsKey(key)) {

                // Run completion code
                if (completion != null) {
                    completion(cachedTiles[key]);
                }

                // Mark it as done for removal
                doneRequests.Add(request);

            }

            // Stop this if we've done enough
            _hexesDone++;
            if (_hexesDone > maxHexesToDoPerUpdate) {
                break;
            }

        }

        // Remove requests that we've done
        foreach (OSMTileRequest request in doneRequests)
        {
            // Removal is deferred to here because a List cannot be modified while foreach
            // enumerates it.
            tileRequestQueue.Remove(request);
        }

        // If there's are still some left
        if (tileRequestQueue.Count > 0 && tileRequestsInProgress < maxTileRequestsInProgress)
        {

            // Pick a pseudorandom one (to make sure everything gets loaded eventually)
            OSMTileRequest next = tileRequestQueue[UnityEngine.Random.Range(0, tileRequestQueue.Count)];

            // Do it
            DoTileRequest(next);

        }

    }

    #endregion

    #region Public methods

    /// <summary>
    /// Fetches one tile without caching and drops z to make its road and water meshes 2D. Place
    /// names, positions and sizes are copied into parallel lists of a TileResource, which is saved
    /// before gotTile runs. Both callbacks fire later, during queue processing in Update.
    /// </summary>
    public void GenerateTileMesh(int zoom, int x, int y, Action<TileResource> gotTile, Action failure = null)
    {

        // Get tile
        GetTile(zoom, x, y, false,
        (tile) => {

            // Put together TileResource
            TileResource tileRes = new TileResource(x, y, zoom, tile.roads.meshModel.tris, 
                                                                tile.roads.meshModel.verts.Select(vector => (Vector2)vector).ToList(),
                                                                tile.water.meshModel.tris,
                                                                tile.water.meshModel.verts.Select(vector => (Vector2)vector).ToList(),
                                                                tile.places.placeNames.Select(place => place.name).ToList(),
                                                                tile.places.placeNames.Select(place => new Vector2(place.x, place.y)).ToList(),
                                                                tile.places.placeNames.Select(place => place.size).ToList());

            // Save tile res
            tileRes.Save(MainManager.instance);

            // Call tile completion functions
            if (gotTile != null)
            {
                gotTile(tileRes);
            }

        },
        () => {

            // Call failure function
            if (failure != null)
            {
                failure();
            }

        });

    }

    /// <summary>
    /// Builds the road and water meshes for hex (x, y) by turning the hex into a map point and
    /// requesting the zoom-12 tiles that cover its bounding box. Each tile's meshes are cut to the
    /// hex outline and merged into one HexResource. The result arrives through gotHex, or through
    /// failure, once every tile request has finished.
    /// </summary>
    public void GenerateHexMesh(int x, int y, Action<HexResource> gotHex, Action failure)
    {

        // Find bottom-left of OSM hex
        float lat = HexGridMath.LatForY(y);
        float lon = HexGridMath.LonForXY(x, y);

        // Find map point for that
        Vector2 pos = OSMMapView.LatLonToMapPoint(new Vector2(lon, lat));

        // Useful variables
        float sideRadius = HexGridMath.SIDE_RADIUS / 360;
        // HexGridMath distances are divided by 360, the same scale WaterCoverageCalculator applies
        // to HEX_RADIUS, so the coverage ratio compares like units.
        float topRadius = HexGridMath.HEX_RADIUS / 360;
        float centerToMidCornerY = HexGridMath.CENTER_TO_MID_CORNER_Y / 360;

        // Useful variables to figure out which tiles we need
        Vector2 topLeft = new Vector2(-pos.x - sideRadius, -pos.y + topRadius);
        // The box is built around -pos, the point that the six cut lines below surround, and
        // GetTiles receives it in this negated frame.
        Vector2 bottomRight = new Vector2(-pos.x + sideRadius, -pos.y - topRadius);

        // Containers
        List<Vector2> waterVerticesList = new List<Vector2>();
        List<int> waterTrianglesList = new List<int>();
        // Running vertex totals, used to offset each tile's triangle indices into the merged
        // lists.
        int waterLastVerticesCount = 0;
        List<Vector2> roadsVerticesList = new List<Vector2>();
        List<int> roadsTrianglesList = new List<int>();
        int roadsLastVerticesCount = 0;

        // Get tiles
        StartCoroutine(GetTiles(
            12, 
            topLeft, 
            bottomRight, 
        (tiles) => {

            // Go through tiles and combine
            foreach (OSMGeneratorTile tile in tiles)
            {

                // Variables to do hex boundary slicing
                Vector2 v0 = new Vector2(-pos.x - sideRadius, -pos.y);
                // Each pair of points defines one cut line, and all six pairs run in the same
                // direction around -pos. That way every cut keeps the same side, the one
                // MeshSlicer treats as positive.
                Vector2 v1 = new Vector2(-pos.x - sideRadius, -pos.y + 1);
                Vector2 v2 = new Vector2(-pos.x + sideRadius, -pos.y);
                Vector2 v3 = new Vector2(-pos.x + sideRadius, -pos.y - 1);
                Vector2 v4 = new Vector2(-pos.x - sideRadius, -pos.y + centerToMidCornerY);
                Vector2 v5 = new Vector2(-pos.x, -pos.y + topRadius);
                // v6 equals v5 and v11 equals v8, because the top and bottom corners each end two
                // cut lines.
                Vector2 v6 = new Vector2(-pos.x, -pos.y + topRadius);
                Vector2 v7 = new Vector2(-pos.x + sideRadius, -pos.y + centerToMidCornerY);
                Vector2 v8 = new Vector2(-pos.x, -pos.y - topRadius);
                Vector2 v9 = new Vector2(-pos.x - sideRadius, -pos.y - centerToMidCornerY);
                Vector2 v10 = new Vector2(-pos.x + sideRadius, -pos.y - centerToMidCornerY);
                Vector2 v11 = new Vector2(-pos.x, -pos.y - topRadius);

                // Slice the water
                if (tile.water.meshModel != null && tile.water.meshModel.tris.Count > 0)
                {

                    MeshModel tileWaterMeshModel = tile.water.meshModel;

                    // Slice away parts outside of hex boundaries
                    MeshSlicer meshSlicer = new MeshSlicer();
                    // Each call replaces the model with its part on the positive side of one line.
                    // After all six cuts, only the part inside the hex outline remains.
                    tileWaterMeshModel = meshSlicer.SliceAndGetPositive2D(tileWaterMeshModel, v0, v1);
                    tileWaterMeshModel = meshSlicer.SliceAndGetPositive2D(tileWaterMeshModel, v2, v3);
                    tileWaterMeshModel = meshSlicer.SliceAndGetPositive2D(tileWaterMeshModel, v4, v5);
                    tileWaterMeshModel = meshSlicer.SliceAndGetPositive2D(tileWaterMeshModel, v6, v7);
                    tileWaterMeshModel = meshSlicer.SliceAndGetPositive2D(tileWaterMeshModel, v8, v9);
                    tileWaterMeshModel = meshSlicer.SliceAndGetPositive2D(tileWaterMeshModel, v10, v11);

                    // Go through each triangle
                    for (int i = 0; i < tileWaterMeshModel.tris.Count; i++)
                    {
                        // Indices are shifted by the vertices already merged from earlier tiles.
                        // For example, if the first tile added 30 vertices, the second tile's
                        // index 0 becomes 30.
                        waterTrianglesList.Add(tileWaterMeshModel.tris[i] + waterLastVerticesCount);
                    }

                    // Go through each vertex
                    for (int i = 0; i < tileWaterMeshModel.verts.Count; i++)
                    {
                        // Adding pos undoes the -pos offset, so merged vertices are relative to
                        // the hex's map point.
                        waterVerticesList.Add((Vector2)(tileWaterMeshModel.verts[i]) + pos);
                    }

                    // Increment
                    waterLastVerticesCount += tileWaterMeshModel.verts.Count;

                }

                // Slice the roads
                if (tile.roads.meshModel != null && tile.roads.meshModel.tris.Count > 0)
                {

                    // Slice away parts outside of hex boundaries
                    MeshModel tileRoadsMeshModel = tile.roads.meshModel;
                    MeshSlicer meshSlicer = new MeshSlicer();
                    // Roads are cut with the same six lines as the water.
                    tileRoadsMeshModel = meshSlicer.SliceAndGetPositive2D(tileRoadsMeshModel, v0, v1);
                    tileRoadsMeshModel = meshSlicer.SliceAndGetPositive2D(tileRoadsMeshModel, v2, v3);
                    tileRoadsMeshModel = meshSlicer.SliceAndGetPositive2D(tileRoadsMeshModel, v4, v5);
                    tileRoadsMeshModel = meshSlicer.SliceAndGetPositive2D(tileRoadsMeshModel, v6, v7);
                    tileRoadsMeshModel = meshSlicer.SliceAndGetPositive2D(tileRoadsMeshModel, v8, v9);
                    tileRoadsMeshModel = meshSlicer.SliceAndGetPositive2D(tileRoadsMeshModel, v10, v11);

                    // Go through each triangle
                    for (int i = 0; i < tileRoadsMeshModel.tris.Count; i++)
                    {
                        // Roads keep their own running count, so road indices point only into
                        // roadsVerticesList.
                        roadsTrianglesList.Add(tileRoadsMeshModel.tris[i] + roadsLastVerticesCount);
                    }

                    // Go through each vertex
                    for (int i = 0; i < tileRoadsMeshModel.verts.Count; i++)
                    {
                        roadsVerticesList.Add((Vector2)(tileRoadsMeshModel.verts[i]) + pos);
                    }

                    // Increment
                    roadsLastVerticesCount += tileRoadsMeshModel.verts.Count;

                }

            }

            // Put together HexResource
            HexResource hexRes = new HexResource(x, y, 
                                                 roadsTrianglesList,
                                                 roadsVerticesList,
                                                 waterTrianglesList,
                                                 waterVerticesList,
                                                 WaterCoverageCalculator.Calculate(waterVerticesList, waterTrianglesList));

            // Save hex res
            hexRes.Save(MainManager.instance);

            // Call hex completion functions
            if (gotHex != null)
            {
                gotHex(hexRes);
            }

        },
        () => {

            // Call failure function
            if (failure != null)
            {
                failure();
            }

        }));

    }

    /// <summary>
    /// Empties the cache and its eviction order together so the two stay in step. Queued requests
    /// and any generation in progress are left as they are, and may fill the cache again.
    /// </summary>
    public void CleanUp()
    {

        // Reset cache
        cachedTileKeys.Clear();
        cachedTiles.Clear();

    }

    #endregion

    #region Private methods

    /// <summary>
    /// Coroutine that queues a cached request for every in-range tile at the given zoom overlapping
    /// the box, then yields each frame until all requests have called back. Completion receives the
    /// tiles in callback order. If any request failed, only failure is called and the collected
    /// tiles are dropped.
    /// </summary>
    private IEnumerator GetTiles(int zoom, Vector2 topLeftMapPoint, Vector2 bottomRightMapPoint, Action<List<OSMGeneratorTile>> completion, Action failure)
    {

        // Find how many tiles for this zoom level
        int n = (int)Mathf.Pow(2f, zoom);

        // Actual formulas
        int leftIndex = (int)(topLeftMapPoint.x * n);
        // Map points are scaled by 2^zoom (4096 at zoom 12) and truncated to tile indices.
        int rightIndex = (int)(bottomRightMapPoint.x * n);
        int topIndex = -(int)(topLeftMapPoint.y * n);
        // The y values are negated so that the top index is not greater than the bottom one. For
        // example, topLeft.y = -0.3330 gives -1363.968, which truncates to -1363 and becomes 1363,
        // while bottomRight.y = -0.3336 gives 1366.
        int bottomIndex = -(int)(bottomRightMapPoint.y * n);

        // Go through the tiles
        bool fail = false;
        int numRequestedTiles = 0;
        // These counters are shared with the callbacks below, which run in later frames as Update
        // and DoTileRequest answer each request.
        int numDoneTiles = 0;
        List<OSMGeneratorTile> tiles = new List<OSMGeneratorTile>();
        for (int i = leftIndex; i <= rightIndex; i++)
        {

            // Check out of bounds
            if (i < 0 || i >= n)
            {
                // Indices outside 0..n-1 are skipped, so a box past the map edge requests fewer
                // tiles. If none remain, completion gets an empty list on the first step.
                continue;
            }

            for (int j = topIndex; j <= bottomIndex; j++)
            {

                // Check out of bounds
                if (j < 0 || j >= n)
                {
                    continue;
                }

                numRequestedTiles += 1;
                // Requests go through the shared queue with caching on, so neighbouring hexes can
                // reuse these tiles.
                GetTile(zoom, i, j, true,
                (tile) => {
                    tiles.Add(tile);
                    numDoneTiles += 1;
                },
                () => {
                    fail = true;
                    numDoneTiles += 1;
                });

                // If fail, stop everything
                if (fail)
                {
                    break;
                }

            }

            if (fail)
            {
                break;
            }

        }

        // Wait for all requests to be done
        while (numDoneTiles < numRequestedTiles)
        {
            // Yielding null resumes on the next frame, giving Update time to work through the
            // queue.
            yield return null;
        }

        // Call the correct callbacks
        if (fail)
        {
            if (failure != null)
            {
                failure();
            }
        }
        else
        {
            completion(tiles);
        }

        // Done
        yield return null;

    }

    /// <summary>
    /// Only enqueues the request. The cache check and generation happen later in Update and
    /// DoTileRequest, so no callback runs inside this call.
    /// </summary>
    private void GetTile(int zoom, int x, int y, bool cache, Action<OSMGeneratorTile> completion, Action failure)
    {

        // Make the request
        OSMTileRequest request = new OSMTileRequest();
        request.zoom = zoom;
        request.x = x;
        request.y = y;
        request.cache = cache;
        request.completion = completion;
        request.failure = failure;

        // Add it to the queue
        tileRequestQueue.Add(request);

    }

    /// <summary>
    /// Starts one request picked by Update. The request stays in tileRequestQueue, and
    /// tileRequestsInProgress stays raised, until the tile is ready or fails, which keeps Update
    /// from starting another.
    /// </summary>
    private void DoTileRequest(OSMTileRequest request)
    {

        // Increment requests count
        tileRequestsInProgress += 1;

        // Variable shortcuts
        int zoom = request.zoom;
        int x = request.x;
        int y = request.y;
        // When cache is false, the tile is neither read from nor written to the cache in this
        // method.
        bool cache = request.cache;
        Action<OSMGeneratorTile> completion = request.completion;
        Action failure = request.failure;

        // Form key
        string key = zoom + "," + x + "," + y;

        // Check if it's in the cache
        if (cache && cachedTiles.ContainsKey(key)) {

            // Run completion code
            if (completion != null) {
                // A cache hit finishes at once: the counter increase above is undone and the
                // request is removed.
                completion(cachedTiles[key]);
            }

            // Increment requests count
            tileRequestsInProgress -= 1;

            // Remove from queue
            tileRequestQueue.Remove(request);

            // Done
            return;

        }

        // Create the tile
        OSMGeneratorTile tile = new OSMGeneratorTile();
        // Init reports back through one of the two callbacks. Both lower the in-progress count and
        // remove the request, so a failure does not stall the queue.
        tile.Init(zoom, x, y, 
        () => {

            // Add to the cache
            if (cache) {

                // Add to dictionary
                cachedTiles[key] = tile;

                // Remove it from key queue
                if (cachedTileKeys.Contains(key)) {
                    // Removing an existing key first moves it to the end, marking it as the newest
                    // for eviction.
                    cachedTileKeys.Remove(key);
                }

                // Add to key queue
                cachedTileKeys.Add(key);

                // Remove unused cached resources
                if (cachedTileKeys.Count > maxCachedTiles) {

                    // Remove from dictionary
                    string firstKey = cachedTileKeys[0];
                    // With 16 allowed, storing a 17th distinct key drops the first key in the list
                    // along with its tile.
                    if (cachedTiles.ContainsKey(firstKey)) {
                        cachedTiles.Remove(firstKey);
                    }

                    // Switch the key list around
                    cachedTileKeys.RemoveAt(0);

                }

            }

            // Call completion functions
            if (completion != null) 
            {
                completion(tile);
            }

            // Remove from queue
            tileRequestsInProgress -= 1;

            // Remove from queue
            tileRequestQueue.Remove(request);

        },
        () => {

            // Call failure functions
            if (failure != null) {
                failure();
            }

            // Remove from queue
            tileRequestsInProgress -= 1;

            // Remove from queue
            tileRequestQueue.Remove(request);

        });
    }

    #endregion

    #region Helper classes

    /// <summary>
    /// Parameters of one queued tile request. The cache flag decides whether DoTileRequest reads
    /// and writes the shared cache, but Update's own cache check ignores it.
    /// </summary>
    private class OSMTileRequest
    {
        public int zoom;
        public int x;
        public int y;
        public bool cache;
        public Action<OSMGeneratorTile> completion;
        public Action failure;
    }

    #endregion

}
