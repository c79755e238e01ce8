/*
 * Checks the map pipeline from tile bytes to screen points. Tiles are fetched over loopback HTTP
 * from a local tile server, parsed into road, water and place meshes, sliced to hexes, and
 * converted between lat/lon, map points, screen points and hex cells. Tests that start a server
 * point the static OSMServer.tileUrl at it and stop the server in finally. Tile loads are
 * asynchronous, so those tests pump EngineLoop.Frame with short sleeps until a callback fires.
 * Tile and Area are shared helpers that turn lat/lon into Web Mercator tile indices and measure
 * flat triangle meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using PRISAREN.API;
using PRISAREN.OSMMesh;
using TileServer;
using UnityEngine;
using Xunit;

// The map: vector tiles from the stand-in tile server through the game's OSM parsing, hex slicing, map maths.
public class MapTests
{
    const float LAT = 47.266f, LON = 11.40f; // the middle of the stand-in map's town

    /// <summary>
    /// Web Mercator tile indices with n = 2^z tiles per side: x is linear in longitude, and y comes
    /// from ln(tan φ + sec φ), so it grows southwards. For example, at z = 11 and lon 11.40, (191.4
    /// / 360) * 2048 ≈ 1088.9, which the int cast truncates to x = 1088.
    /// </summary>
    static int Tile(int z, double lon, double lat, out int y)
    {
        double n = Math.Pow(2, z), r = lat * Math.PI / 180;
        y = (int)((1 - Math.Log(Math.Tan(r) + 1 / Math.Cos(r)) / Math.PI) / 2 * n);
        return (int)((lon + 180) / 360 * n);
    }

    /// <summary>
    /// Sums each triangle's area with the cross product of two edges in x and y, ignoring z; Abs
    /// makes winding order irrelevant. For example, (0,0), (2,0), (0,2) gives |2*2 - 0*0| / 2 = 2.
    /// Trailing indices that do not make a full triangle are skipped.
    /// </summary>
    static float Area(List<Vector3> verts, List<int> tris)
    {
        float area = 0;
        for (int i = 0; i + 2 < tris.Count; i += 3)
        {
            Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
            area += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2;
        }
        return area;
    }

    [Fact]
    public void TileFromTheTileServerBecomesRoadWaterAndPlaceMeshes()
    {
        int port = Play.FreePort();
        var server = new StandInTileServer();
        server.Start("http://127.0.0.1:" + port + "/");
        // The URL is static, so every tile load that follows fetches from this server; it is not
        // reset after the test.
        OSMServer.tileUrl = "http://127.0.0.1:" + port + "/data/v3/";
        try
        {
            int y, x = Tile(11, LON, LAT, out y);
            var tile = new OSMGeneratorTile();
            // Stays null until a callback fires: true means success and false means failure, which
            // ends the wait early.
            bool? loaded = null;
            tile.Init(11, x, y, () => loaded = true, () => loaded = false);
            // Waits at most 1000 frames of 0.02 s with 2 ms sleeps, giving the download time to
            // finish before the assertions.
            for (int i = 0; i < 1000 && loaded == null; i++)
            {
                EngineLoop.Frame(0.02f);
                Thread.Sleep(2);
            }

            Assert.True(loaded);
            // All the tile's layers come from a single fetch.
            Assert.Equal(1, server.requestCount);
            // one quad (two triangles) per road segment; zoom 11 keeps motorway, trunk and primary roads only
            Assert.True(tile.roads.meshModel.verts.Count > 0);
            // Four vertices and six indices per quad, so the index count is verts / 4 * 6.
            Assert.Equal(tile.roads.meshModel.verts.Count / 4 * 6, tile.roads.meshModel.tris.Count);
            var allRoads = new OSMGeneratorTileRoads { tileSize = 4096 };
            // The same tile encoded straight from the map data, parsed with 12 as the zoom
            // argument, must yield more road vertices, which shows road classes are filtered by
            // zoom.
            allRoads.ParsePbf(VectorTileEncoder.Encode(MapData.LoadDefault(), 11, x, y), 12, () => { });
            Assert.True(allRoads.meshModel.verts.Count > tile.roads.meshModel.verts.Count);
            Assert.True(tile.water.meshModel.tris.Count > 0);
            // map units: the tile is [x/n, (x+1)/n] by [-(y+1)/n, -y/n]
            float n = 2048;
            // The 0.1-tile margin allows for water clipped a little beyond the tile edge.
            Assert.All(tile.water.meshModel.verts, v => Assert.InRange(v.x, (x - 0.1f) / n, (x + 1.1f) / n));
            var city = Assert.Single(tile.places.placeNames, p => p.name == "Harrowmere");
            // Place positions are the negated map point of their lat/lon, so they must match to
            // within 1e-6.
            Vector2 cityPoint = -OSMMapView.LatLonToMapPoint(new Vector2(LON, LAT));
            Assert.InRange(city.x - cityPoint.x, -1e-6f, 1e-6f);
            Assert.InRange(city.y - cityPoint.y, -1e-6f, 1e-6f);
            Assert.DoesNotContain(tile.places.placeNames, p => p.name == "Valdoria"); // a country: zoom < 6 only
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void WaterPolygonsAreTriangulatedWithTheirHolesAndClippedToTheTile()
    {
        int z = 12, y, x = Tile(z, LON, LAT, out y);
        double n = Math.Pow(2, z);
        // Tile edges in degrees, found by inverting the x formula of Tile.
        double west = x / n * 360 - 180, east = (x + 1) / n * 360 - 180;
        // a lake with an island inside the tile, and a lake that runs over the tile's east edge
        double mid = (west + east) / 2, w = (east - west) / 8;
        // Each polygon lists its outer ring first and any holes after it.
        string json = "{\"layers\":{\"water\":[" +
            "{\"properties\":{\"class\":\"lake\"},\"polygon\":[" + Square(mid - 2 * w, LAT - 0.01, mid + 2 * w, LAT + 0.01) + "," + Square(mid - w, LAT - 0.004, mid + w, LAT + 0.004) + "]}," +
            "{\"properties\":{\"class\":\"lake\"},\"polygon\":[" + Square(east - w, LAT - 0.01, east + w, LAT + 0.01) + "]}" +
            "]}}";
        byte[] bytes = VectorTileEncoder.Encode(MapData.Parse(json), z, x, y);

        var water = new OSMGeneratorTileWater { tileSize = 4096 };
        water.ParsePbf(bytes, () => { });

        // Projects into tile units 0..4096: index 0 is x and index 1 is y. y grows southwards, so
        // the southern latitude minus the northern one gives a positive height.
        Func<double, double, double[]> p = (lon, lat) => VectorTileEncoder.Project(lon, lat, z, x, y, 4096);
        double lakeH = p(mid, LAT - 0.01)[1] - p(mid, LAT + 0.01)[1], islandH = p(mid, LAT - 0.004)[1] - p(mid, LAT + 0.004)[1];
        double wUnits = p(mid + w, LAT)[0] - p(mid, LAT)[0];
        // w is 4096 / 8 = 512 units, so only 512 units of the east lake lie inside the tile, plus
        // the 64-unit buffer, giving 576. The 2% tolerance absorbs Mercator stretch across the
        // lakes' latitude span.
        double expected = 4 * wUnits * lakeH - 2 * wUnits * islandH   // lake less island
                        + (wUnits + 64) * lakeH;                      // east lake up to the 64-unit buffer
        Assert.InRange(Area(water.meshModel.verts, water.meshModel.tris), expected * 0.98, expected * 1.02);
    }

    static string Square(double lon0, double lat0, double lon1, double lat1)
    {
        // "R" with the invariant culture keeps a dot as the decimal separator in any locale and
        // round-trips the double.
        Func<double, double, string> c = (a, b) => "[" + a.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "," + b.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "]";
        // Corners go SW, SE, NE, NW, with the ring left open.
        return "[" + c(lon0, lat0) + "," + c(lon1, lat0) + "," + c(lon1, lat1) + "," + c(lon0, lat1) + "]";
    }

    // Slices a mesh to the hex of radius HEX_RADIUS at the origin the way OSMManager.GenerateHexMesh does.
    static MeshModel SliceToHex(MeshModel model)
    {
        // Hex constants divided by 360 give map units. The six cuts are the two vertical sides at
        // ±s, then four slanted edges running through the points (0, ±r) and the corners (±s, ±c).
        // Each cut keeps the positive side of its line.
        float s = HexGridMath.SIDE_RADIUS / 360, r = HexGridMath.HEX_RADIUS / 360, c = HexGridMath.CENTER_TO_MID_CORNER_Y / 360;
        var slicer = new MeshSlicer();
        model = slicer.SliceAndGetPositive2D(model, new Vector2(-s, 0), new Vector2(-s, 1));
        model = slicer.SliceAndGetPositive2D(model, new Vector2(s, 0), new Vector2(s, -1));
        model = slicer.SliceAndGetPositive2D(model, new Vector2(-s, c), new Vector2(0, r));
        model = slicer.SliceAndGetPositive2D(model, new Vector2(0, r), new Vector2(s, c));
        model = slicer.SliceAndGetPositive2D(model, new Vector2(0, -r), new Vector2(-s, -c));
        model = slicer.SliceAndGetPositive2D(model, new Vector2(s, -c), new Vector2(0, -r));
        return model;
    }

    [Fact]
    public void HexSliceKeepsTheHexAndItsWaterCoverage()
    {
        float r = HexGridMath.HEX_RADIUS / 360;
        // A quad of two triangles spanning (x0, y0) to (x1, y1).
        Func<float, float, float, float, MeshModel> rect = (x0, y0, x1, y1) => new MeshModel(
            new List<Vector3> { new Vector3(x0, y0), new Vector3(x1, y0), new Vector3(x1, y1), new Vector3(x0, y1) },
            new List<int> { 0, 2, 1, 0, 3, 2 });

        // A square 6r wide contains the whole hex, so the slices leave exactly the hex, whose area
        // is 3√3/2 r².
        MeshModel all = SliceToHex(rect(-3 * r, -3 * r, 3 * r, 3 * r));
        float hexArea = 3 * Mathf.Sqrt(3) / 2 * r * r;
        Assert.InRange(Area(all.verts, all.tris), hexArea * 0.999f, hexArea * 1.001f);
        Assert.InRange(WaterCoverageCalculator.Calculate(all.verts.Select(v => (Vector2)v).ToList(), all.tris), 0.999f, 1.001f);

        MeshModel east = SliceToHex(rect(0, -3 * r, 3 * r, 3 * r));
        // Cutting at x = 0 halves the symmetric hex, so coverage is 0.5.
        Assert.InRange(WaterCoverageCalculator.Calculate(east.verts.Select(v => (Vector2)v).ToList(), east.tris), 0.499f, 0.501f);

        MeshModel outside = SliceToHex(rect(2 * r, -3 * r, 3 * r, 3 * r));
        // A rectangle starting at 2r must fall wholly outside, leaving no triangles.
        Assert.Empty(outside.tris);
    }

    /// <summary>
    /// Records each callback by name so the map view can be initialised without a game handler.
    /// </summary>
    class NoDelegate : HexMapViewDelegate
    {
        public List<string> calls = new List<string>();
        public void HandleHexTap(HexModel hexModel, HexView view) { calls.Add("tap"); }
        public void HandleMapIndicatorTap(HexModel hexModel, HexView view) { calls.Add("indicator"); }
        public void HandleViewBoundsChange(double leftLon, double rightLon, double bottomLat, double topLat, bool empireOnly) { calls.Add("bounds"); }
        public void HandleDrag() { calls.Add("drag"); }
        public void HandleHold(int x, int y) { calls.Add("hold"); }
        public void HandleHoldEnd() { calls.Add("holdEnd"); }
    }

    [Fact]
    public void LatLonAndScreenPointsRoundTrip()
    {
        const float PX = 2f; // map points are floats: about a pixel at zoom 16
        // The map view relies on the hex grid's tables, so the grid is initialised before the view
        // is created.
        HexGridMath.Initialize();
        var map = new GameObject("map").AddComponent<HexMapView>();
        map.Initialize(new NoDelegate());
        map.CenterOnLatLonAndZoom(LAT, LON, 16, false);

        Vector2 middle = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
        Vector2 at = map.ScreenCoordForLatLon(new Vector2(LON, LAT));
        Assert.InRange((at - middle).magnitude, 0, PX);

        Vector2 screen = middle + new Vector2(150, -90);
        Vector2 lonLat = map.LatLonForScreenCoord(screen);
        Assert.InRange((map.ScreenCoordForLatLon(lonLat) - screen).magnitude, 0, PX);
        Assert.True(lonLat.x > LON && lonLat.y < LAT); // right is east, down is south

        // at zoom 16 a hex is 2 * SIDE_RADIUS degrees of longitude wide: 256 * 2^16 px for 360 degrees
        Vector2 hexRight = map.ScreenCoordForLatLon(new Vector2(LON + 2 * HexGridMath.SIDE_RADIUS, LAT));
        // At zoom 16 the world is 256 * 65536 pixels per 360 degrees, so the hex width in degrees
        // / 360 times that is the pixel span.
        Assert.InRange(hexRight.x - at.x, 2 * HexGridMath.SIDE_RADIUS / 360 * 256 * 65536 - PX, 2 * HexGridMath.SIDE_RADIUS / 360 * 256 * 65536 + PX);

        // a bottom panel without re-centering leaves the map where it is; with it, the point moves up to the free area's middle
        map.AddBottomScreenOffset("inspector", 170, false);
        // Passing false adds the panel without moving the map, so the earlier point stays put.
        Assert.InRange((map.ScreenCoordForLatLon(lonLat) - screen).magnitude, 0, PX);
        map.CenterOnLatLon(LAT, LON);
        // Re-centering puts the point in the middle of the free area, 170 / 2 = 85 px above the
        // screen middle.
        Assert.InRange((map.ScreenCoordForLatLon(new Vector2(LON, LAT)) - (middle + new Vector2(0, 85))).magnitude, 0, PX);
        Vector2 current = map.GetCurrentLatLon();
        // GetCurrentLatLon returns lon in x and lat in y.
        Assert.InRange(current.x - LON, -1e-4f, 1e-4f);
        Assert.InRange(current.y - LAT, -1e-4f, 1e-4f);

        // Destroyed so that the GameObject does not carry over into other tests.
        UnityEngine.Object.DestroyImmediate(map.gameObject);
    }

    [Fact]
    public void RunPointsAreCapturedByTheHexWithTheNearestCentre()
    {
        HexGridMath.Initialize();
        for (int i = 0; i < 400; i++)
        {
            // A 20 by 20 grid around the centre: i % 20 steps latitude and i / 20 steps longitude,
            // each from -10 to 9 steps.
            float lat = LAT + (i % 20 - 10) * 0.00037f, lon = LON + (i / 20 - 10) * 0.00041f;
            int x, y;
            HexGridMath.PreciseLatLonToXY(lat, lon, out x, out y);
            float cLat, cLon;
            HexGridMath.XYToLatLon(x, y, out cLat, out cLon);
            float own = LatLonMath.LatLonDistance(cLat, cLon, lat, lon);
            foreach (Point n in HexGridMath.GetNeighbours(x, y))
            {
                HexGridMath.XYToLatLon(n.x, n.y, out cLat, out cLon);
                // The chosen hex's centre must be no farther than any neighbour's, with 0.01 slack
                // for ties on hex edges.
                Assert.True(own <= LatLonMath.LatLonDistance(cLat, cLon, lat, lon) + 0.01f, "point " + i + " is nearer to hex " + n.x + "," + n.y);
            }
        }
    }

    [Fact]
    public void LinesBetweenCellsStayBetweenTheirEndsInEveryDirection()
    {
        // All eight sign and slope combinations, shallow and steep.
        foreach (var (dx, dy) in new[] { (4, 2), (4, -2), (-4, 2), (-4, -2), (2, 4), (2, -4), (-2, 4), (-2, -4) })
        {
            Assert.All(HexGridMath.GridInterpolation(0, 0, dx, dy), p =>
            {
                // Every interpolated cell lies within the bounding box of the two ends.
                Assert.InRange(p.x, Math.Min(0, dx), Math.Max(0, dx));
                Assert.InRange(p.y, Math.Min(0, dy), Math.Max(0, dy));
            });
        }
    }

    [Fact]
    public void LatitudesUpToTheLimitFindTheirOwnRow()
    {
        HexGridMath.Initialize();
        foreach (float lat in new[] { 47.266f, 82f, 84.9f, -83f })
        {
            // Row height shrinks with cos(lat); half a row either way still counts as the point's
            // own row.
            float rowHeight = Mathf.Cos(lat * Mathf.Deg2Rad) * HexGridMath.HEX_RADIUS * 1.5f;
            Assert.InRange(HexGridMath.LatForY(HexGridMath.yForLat(lat)) - lat, -rowHeight / 2, rowHeight / 2);
        }
    }

    // the phone's compass, as the game reads it (the stand-in's points north)
    class Compass : MobileLocationDelegate
    {
        public float reading;
        /// <summary>
        /// The heading returns whatever the test sets, in place of the device sensor.
        /// </summary>
        public override float heading { get { return reading; } }
    }

    [Fact]
    public void QueryingStartsAgainAndAQuietCompassGivesWayToTheRunDirection()
    {
        var phone = new Compass();
        EngineLoop.SetLocationEnabled(true);
        EngineLoop.SetLocation(LAT, LON, 5);
        Input.location.Start();
        phone.StopQuerying();
        Assert.False(phone.querying);
        phone.StartQuerying();
        Assert.True(phone.querying);

        var manager = new LocationManager();
        // The manager keeps its location source in a private field, so reflection injects the test
        // compass.
        typeof(LocationManager).GetField("location", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, phone);
        phone.reading = -30;
        manager.Update();
        Assert.Equal(15f, manager.heading);
        phone.reading = 0;
        // Eight one-second frames with a zero reading precede the step east, after which the
        // heading must be -90 to two decimal places.
        for (int i = 0; i < 8; i++)
        {
            EngineLoop.Frame(1f);
            manager.Update();
        }
        EngineLoop.SetLocation(LAT, LON + 0.001, 5); // a step east
        manager.Update();
        Assert.Equal(-90f, manager.heading, 2);
    }

    [Fact]
    public void ALoadedTileHidesAndFreesItsMeshesWhenDropped()
    {
        var server = new StandInTileServer();
        string url = "http://127.0.0.1:" + Play.FreePort() + "/";
        server.Start(url);
        OSMServer.tileUrl = url + "data/v3/";
        // Nothing listens on this port, so the tile's meshes must be built locally.
        Resource.BASE_URL = "http://127.0.0.1:" + Play.FreePort(); // no game server: the tile's meshes are made here
        var main = BareMainManager.Use();
        main._osmManager = new OSMManager();
        main._osmManager.Init(() => { });
        try
        {
            int y, x = Tile(12, LON, LAT, out y);
            var tile = new GameObject("tile").AddComponent<OSMTileView>();
            bool loaded = false;
            tile.Initialize(new GameObject("osm").AddComponent<OSMMapView>(), 12, x, y, () => loaded = true, () => { });
            for (int i = 0; i < 1000 && !loaded; i++)
            {
                EngineLoop.Frame(0.02f);
                // The OSM manager is pumped along with the frames while the tile loads.
                MainManager.osmManager.Update();
                Thread.Sleep(2);
            }
            Assert.True(loaded);
            tile.Hide();
            Assert.False(tile.gameObject.activeSelf);

            var meshes = tile.GetComponent<OSMMeshesView>();
            // References are taken before CleanUp so their destruction can be checked after it.
            Mesh roads = meshes.roadsMesh, water = meshes.waterMesh;
            Assert.True(roads.triangles.Length > 0);
            meshes.CleanUp();
            // Unity destroys objects at the end of a frame, and a destroyed Mesh compares equal to
            // null, so a frame must pass before the check.
            EngineLoop.Frame(0.02f);
            Assert.True(roads == null && water == null);

            // A single triangle gives the view a fresh roads mesh, which must be freed when the
            // GameObject itself is destroyed two frames later.
            meshes.Initialize(new List<int> { 0, 1, 2 }, new List<Vector2> { Vector2.zero, Vector2.up, Vector2.right }, null, null, 0, 0, false);
            roads = meshes.roadsMesh;
            UnityEngine.Object.Destroy(tile.gameObject);
            EngineLoop.Frame(0.02f);
            EngineLoop.Frame(0.02f);
            Assert.True(roads == null);
        }
        finally
        {
            server.Stop();
        }
    }
}
