/*
 * Turns a vector map tile into game geometry and labels. OSMGeneratorTile requests a tile's bytes
 * for a zoom and tile position, then passes them to the water, road and place parsers through
 * nested callbacks. It then scales every vertex and label from the 4096-unit tile grid into world
 * units, where the whole map spans 0 to 1 on x and 0 to -1 on y. MeshSlicer clips a triangle mesh
 * to one side of a 2D line. The other classes are serializable data holders and table rows for a
 * SQLite tile store.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mapbox.VectorTile.Geometry;
using Mapbox.VectorTile.ExtensionMethods;
using Mapbox.VectorTile;
using System;
using SQLite4Unity3d;
using Unity.IO.Compression;

namespace PRISAREN.OSMMesh
{
    /// <summary>
    /// verts holds positions and tris holds vertex indices, three per triangle.
    /// </summary>
    [Serializable]
    public class MeshModel
    {
        public List<Vector3> verts;
        public List<int> tris;

        public MeshModel(List<Vector3> verts = null, List<int> tris = null)
        {
            this.verts = verts;
            this.tris = tris;
        }
    }

    /// <summary>
    /// x and y are tile grid units when parsed and world units after OSMGeneratorTile rescales
    /// them.
    /// </summary>
    [Serializable]
    public class PlaceNameOSMModel
    {
        public float x;
        public float y;
        public float size;
        public string name;
    }

    /// <summary>
    /// A hex coordinate pair in serializable form, collected in a list by RequiredHexesListModel.
    /// </summary>
    [Serializable]
    public class RequiredHexModel
    {
        public int x;
        public int y;
    }

    [Serializable]
    public class RequiredHexesListModel
    {
        public List<RequiredHexModel> hexes;
    }

    /// <summary>
    /// Keeps per-slice output in fields that each SliceAndGetPositive2D call resets, so one
    /// instance serves repeated calls but not overlapping ones.
    /// </summary>
    public class MeshSlicer
    {
        private MeshModel input;

        private List<Vector3> newVerts = new List<Vector3>();
        private List<int> newTris = new List<int>();

        /// <summary>
        /// Maps an input vertex index to its output index, so a kept vertex shared by several
        /// triangles is written once.
        /// </summary>
        private Dictionary<int, int> oldToNewTrisMapping = new Dictionary<int, int>();
        /// <summary>
        /// Stays equal to newVerts.Count throughout a slice.
        /// </summary>
        private int nextVertIndex;

        public MeshSlicer() { }

        // *
        // Slicing is defined by two points.
        //
        // Returns MeshModel of everything on the positive side of the plane.
        // *
        public MeshModel SliceAndGetPositive2D(MeshModel model, Vector2 planePointA, Vector2 planePointB)
        {
            // reset our variables
            input = model;
            newVerts = new List<Vector3>();
            newTris = new List<int>();
            oldToNewTrisMapping = new Dictionary<int, int>();
            nextVertIndex = 0;

            // have a look at every triangle
            for (int i = 0; i <= input.tris.Count - 3; i += 3)
            {
                // Only whole triples are read; trailing indices that do not form a triangle are
                // ignored.
                var point0 = input.verts[input.tris[i]];
                var point1 = input.verts[input.tris[i + 1]];
                var point2 = input.verts[input.tris[i + 2]];

                // find out where each point is in relation to the plane
                var cp0 = (point0.x - planePointA.x) * (planePointB.y - planePointA.y) - (point0.y - planePointA.y) * (planePointB.x - planePointA.x);
                // Each value is the 2D cross product of (B - A) and (point - A), so its sign gives
                // the side of line AB. For A (0,0) and B (0,1) it reduces to point.x, so points
                // with x of 0 or more count as positive, including those on the line.
                var cp1 = (point1.x - planePointA.x) * (planePointB.y - planePointA.y) - (point1.y - planePointA.y) * (planePointB.x - planePointA.x);
                var cp2 = (point2.x - planePointA.x) * (planePointB.y - planePointA.y) - (point2.y - planePointA.y) * (planePointB.x - planePointA.x);

                // Every sign combination with at least one kept point has a branch; a triangle
                // with all three points negative matches none and is dropped.
                if (cp0 >= 0 && cp1 >= 0 && cp2 >= 0)
                {
                    // if points 0, 1, and 2 are all in the positive side of the plane
                    AddExistingVert(i);
                    AddExistingVert(i + 1);
                    AddExistingVert(i + 2);
                }
                else if (cp0 < 0 && cp1 >= 0 && cp2 >= 0)
                {
                    // if point 0 is on the negative side of the plane,
                    // put a line where the slicing plane cut through it.
                    Vector2 c1 = intersection(point0, point1, planePointA, planePointB);
                    Vector2 c2 = intersection(point0, point2, planePointA, planePointB);

                    // The kept quadrilateral c1, p1, p2, c2 is split into (c1, p1, p2) and (c1,
                    // p2, c2), keeping the input winding; c1 is appended twice because cut points
                    // are never shared.
                    AddNewVert(c1);
                    AddExistingVert(i + 1);
                    AddExistingVert(i + 2);

                    AddNewVert(c1);
                    AddExistingVert(i + 2);
                    AddNewVert(c2);
                }
                else if (cp0 >= 0 && cp1 < 0 && cp2 >= 0)
                {
                    // if point 1 is on the negative side of the plane,
                    // put a line where the slicing plane cut through it.
                    Vector2 c1 = intersection(point1, point0, planePointA, planePointB);
                    Vector2 c2 = intersection(point1, point2, planePointA, planePointB);

                    // Same split rotated so that point 1 is the removed corner; the next branch
                    // does the same for point 2.
                    AddNewVert(c2);
                    AddExistingVert(i + 2);
                    AddExistingVert(i);

                    AddNewVert(c2);
                    AddExistingVert(i);
                    AddNewVert(c1);
                }
                else if (cp0 >= 0 && cp1 >= 0 && cp2 < 0)
                {
                    // if point 2 is on the negative side of the plane,
                    // put a line where the slicing plane cut through it.
                    Vector2 c1 = intersection(point2, point0, planePointA, planePointB);
                    Vector2 c2 = intersection(point2, point1, planePointA, planePointB);

                    AddNewVert(c1);
                    AddExistingVert(i);
                    AddExistingVert(i + 1);

                    AddNewVert(c1);
                    AddExistingVert(i + 1);
                    AddNewVert(c2);
                }
                else if (cp0 >= 0 && cp1 < 0 && cp2 < 0)
                {
                    // if points 1 and 2 are on the negative side of the plane
                    Vector2 c1 = intersection(point0, point1, planePointA, planePointB);
                    Vector2 c2 = intersection(point0, point2, planePointA, planePointB);

                    // Only the corner at point 0 survives, as the smaller triangle (p0, c1, c2)
                    // with the same winding; the next two branches do this for points 1 and 2.
                    AddExistingVert(i);
                    AddNewVert(c1);
                    AddNewVert(c2);
                }
                else if (cp0 < 0 && cp1 >= 0 && cp2 < 0)
                {
                    // if points 0 and 2 are on the negative side of the plane
                    Vector2 c1 = intersection(point1, point0, planePointA, planePointB);
                    Vector2 c2 = intersection(point1, point2, planePointA, planePointB);

                    AddExistingVert(i + 1);
                    AddNewVert(c2);
                    AddNewVert(c1);
                }
                else if (cp0 < 0 && cp1 < 0 && cp2 >= 0)
                {
                    // if points 0 and 1 are on the negative side of the plane
                    Vector2 c1 = intersection(point2, point0, planePointA, planePointB);
                    Vector2 c2 = intersection(point2, point1, planePointA, planePointB);

                    AddExistingVert(i + 2);
                    AddNewVert(c1);
                    AddNewVert(c2);
                }
            }

            var retValue = new MeshModel();
            retValue.verts = newVerts;
            retValue.tris = newTris;

            return retValue;
        }

        void AddExistingVert(int triIndex)
        {
            // Looks up the input vertex referenced by tris[triIndex], copies it into newVerts the
            // first time it is seen, and appends its output index.
            var oldVertIndex = input.tris[triIndex];

            if (!oldToNewTrisMapping.ContainsKey(oldVertIndex))
            {
                // if this is a new vertex
                var vert = input.verts[oldVertIndex];
                newVerts.Add(vert);
                oldToNewTrisMapping[oldVertIndex] = nextVertIndex;
                nextVertIndex++;
            }

            var newVertIndex = oldToNewTrisMapping[oldVertIndex];
            newTris.Add(newVertIndex);
        }

        void AddNewVert(Vector2 vert)
        {
            // Always appends a fresh vertex, so cut points are never merged even when neighbouring
            // triangles cut the same edge; the Vector2 converts to a Vector3 with z 0.
            newVerts.Add(vert);
            newTris.Add(nextVertIndex);
            nextVertIndex++;
        }

        // https://en.wikipedia.org/wiki/Line–line_intersection#Given_two_points_on_each_line
        Vector2 intersection(Vector2 line1Point1, Vector2 line1Point2, Vector2 line2Point1, Vector2 line2Point2)
        {
            // Works in double and returns where the line through the first two points meets the
            // line through the last two. Callers pass a triangle edge with one endpoint on each
            // side, so the result lies on that edge.
            double x1 = line1Point1.x, y1 = line1Point1.y,
            x2 = line1Point2.x, y2 = line1Point2.y,
            x3 = line2Point1.x, y3 = line2Point1.y,
            x4 = line2Point2.x, y4 = line2Point2.y;

            var px = ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) /
                      ((x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4));

            var py = ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) /
                      ((x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4));

            return new Vector2((float)px, (float)py);
        }
    }

    public class images
    {
        /// <summary>
        /// Row types for the SQLite library's table mapping, which by default uses class and
        /// property names as table and column names; tile_data holds raw tile bytes.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public string tile_id { get; set; }

        public byte[] tile_data { get; set; }

        public override string ToString ()
        {
            return string.Format ("tile id: {0}", tile_id);
        }
    }

    public class tiles
    {
        /// <summary>
        /// Rows keyed by zoom level, column and row, as ToString prints them.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long zoom_level { get; set; }

        public long tile_column { get; set; }
        public long tile_row { get; set; }
        public byte[] tile_data{ get; set; }

        public override string ToString ()
        {
            return string.Format ("tile id: {0},{1},{2}", zoom_level, tile_column, tile_row);
        }
    }

    public class OSMGeneratorTile
    {
        private const int TILE_SIZE = 4096; //2d grid resolution. The lower the faster.

        public OSMGeneratorTileWater water { get; private set; }
        public OSMGeneratorTileRoads roads { get; private set; }
        public OSMGeneratorTilePlaces places { get; private set; }

        private int zoom;
        private int x;
        private int y;

        /// <summary>
        /// Recreates water, roads and places, then requests the tile; loadSuccess or loadFail is
        /// called later from the request's callbacks.
        /// </summary>
        public void Init(int zoomLevel, int tileX, int tileY, Action loadSuccess, Action loadFail)
        {
            zoom = zoomLevel;
            x = tileX;
            y = tileY;

            // n is the number of tiles along each axis at this zoom, e.g. 1024 at zoom 10.
            float n = Mathf.Pow(2, zoom);

            water = new OSMGeneratorTileWater();
            water.tileSize = TILE_SIZE;

            roads = new OSMGeneratorTileRoads();
            roads.tileSize = TILE_SIZE;

            places = new OSMGeneratorTilePlaces();

            OSMServer.Request(zoom, x, y, (bytes) =>
            {
                ParseData(bytes, n, loadSuccess, loadFail);
            },
            (msg) =>
            {
                // The failure message is dropped; callers only learn that loading failed.
                loadFail();
            });
        }

        void ParseData(byte[] data, float n, Action loadSuccess, Action loadFail)
        {
            // Each parser starts in the previous one's completion callback, and the scaling below
            // runs only after all three have finished.
            water.ParsePbf(data, () =>
            {
                roads.ParsePbf(data, zoom, () =>
                {
                    places.ParsePbf(data, zoom, () =>
                    {
                        // our hexes are 1x1 so the plane needs to be scaled appropriately
                        var scale = 1.0f / (n * TILE_SIZE);
                        // scale fits 4096 grid units into a tile of width 1/n, and pos is the
                        // tile's corner. Example: zoom 2 (n 4), tile x 1 and vertex x 2048 give
                        // 2048 / 16384 + 0.25 = 0.375. y is negated so higher tile rows sit lower
                        // in world space.
                        var pos = new Vector3(x / n, -y / n, 0);

                        for (var i = 0; i < water.meshModel.verts.Count; ++i)
                        {
                            water.meshModel.verts[i] = water.meshModel.verts[i] * scale + pos;
                        }

                        for (var i = 0; i < roads.meshModel.verts.Count; ++i)
                        {
                            roads.meshModel.verts[i] = roads.meshModel.verts[i] * scale + pos;
                        }

                        for (var i = 0; i < places.placeNames.Count; ++i)
                        {
                            // Place coordinates use the same scale and corner as the mesh
                            // vertices.
                            places.placeNames[i].x = places.placeNames[i].x * scale + pos.x;
                            places.placeNames[i].y = places.placeNames[i].y * scale + pos.y;
                        }

                        loadSuccess();
                    });
                });
            });

        }

        /// <summary>
        /// Inflates gzip data by copying through a 16 KB buffer until Read returns 0.
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (GZipStream decompress = new GZipStream(stream, CompressionMode.Decompress))
                {
                    using (MemoryStream output = new MemoryStream())
                    {
                        byte[] buffer = new byte[16 * 1024];
                        int read;
                        while ((read = decompress.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                        }

                        return output.ToArray();
                    }
                }
            }
        }
    }

    public class OSMGeneratorTilePlaces
    {
        /// <summary>
        /// Rebuilt on each ParsePbf call; positions stay in tile grid units until OSMGeneratorTile
        /// rescales them.
        /// </summary>
        public List<PlaceNameOSMModel> placeNames;
        /// <summary>
        /// Runs synchronously and calls completion at the end; the zoom decides which place classes
        /// are kept.
        /// </summary>
        public void ParsePbf(byte[] pbfBytes, int zoom, Action completion)
        {
            var tile = new VectorTile(pbfBytes);

            placeNames = new List<PlaceNameOSMModel>();

            foreach (string layerName in tile.LayerNames())
            {
                VectorTileLayer layer = tile.GetLayer(layerName);
                if (layer.Name == "place")
                {
                    for (int i = 0; i < layer.FeatureCount(); i++)
                    {
                        VectorTileFeature feature = layer.GetFeature(i);
                        var properties = feature.GetProperties();

                        // Features that are not points, or that lack a class property, are
                        // skipped.
                        if (feature.GeometryType == GeomType.POINT && properties.ContainsKey("class"))
                        {
                            string placeClass = (string)feature.GetValue("class");

                            // Zoom 11 keeps small and large settlements, zooms 9 and 10 only
                            // capitals and cities, and zooms below 6 countries and states. Zooms 6
                            // to 8 and 12 and above keep no labels.
                            var showInVillagesZoom = zoom == 11 && (placeClass == "village" || placeClass == "suburb" || placeClass == "town" || placeClass == "hamlet" || placeClass == "island" || placeClass == "city");

                            var showInCapitalZoom = (zoom == 9 || zoom == 10) && (placeClass == "capital" || placeClass == "city");

                            var showOnLandZoom = zoom < 6 && (placeClass == "country" || placeClass == "state");

                            if (showInVillagesZoom || showOnLandZoom || showInCapitalZoom)
                            {
                                string name;
                                // The English name comes from "name:en", then "name_en"; a feature
                                // with neither as a string gets no label.
                                if (properties.ContainsKey("name:en") && (feature.GetValue("name:en") is string))
                                {
                                    name = (string)feature.GetValue("name:en");
                                }
                                else if (properties.ContainsKey("name_en") && (feature.GetValue("name_en") is string))
                                {
                                    name = (string)feature.GetValue("name_en");
                                }
                                else
                                {
                                    continue;
                                }

                                // Rank defaults to 6 when missing or not an integer. Converting
                                // through invariant-culture text accepts numeric and string values
                                // such as "3", while "3.5" fails and keeps 6.
                                int rank = 6;
                                int parsedRank;
                                if (properties.ContainsKey("rank") && int.TryParse(Convert.ToString(feature.GetValue("rank"), System.Globalization.CultureInfo.InvariantCulture), out parsedRank))
                                {
                                    rank = parsedRank;
                                }

                                // get the single point
                                long x0 = 0;
                                long y0 = 0;

                                // Adds up the parameters of every command, so a point's single
                                // MoveTo gives its position; a command's repeat count is its value
                                // shifted right by three bits.
                                for (int g = 0; g < feature.GeometryCommands.Count; g++)
                                {
                                    uint geomCmd = feature.GeometryCommands[g];
                                    uint geomCmdRepeat = geomCmd >> 3;

                                    for (int c = 0; c < geomCmdRepeat; c++)
                                    {
                                        g += 1;
                                        // Zigzag decoding turns the unsigned parameter into a
                                        // signed delta, e.g. 3 becomes -2 and 4 becomes 2.
                                        long x = (feature.GeometryCommands[g] >> 1) ^ (-(feature.GeometryCommands[g] & 1));
                                        g += 1;
                                        long y = (feature.GeometryCommands[g] >> 1) ^ (-(feature.GeometryCommands[g] & 1));

                                        x0 += x;
                                        // y is negated so that lower rows in the tile become
                                        // negative values, matching the -y offset applied later.
                                        y0 -= y;
                                    }
                                }

                                // Keeps only points inside the tile's own 4096-unit square, edges
                                // included, and drops those in any surrounding margin.
                                if (x0 >= 0 && x0 <= 4096 && y0 <= 0 && y0 >= -4096)
                                {
                                    name = CleanName(name);

                                    // Land labels shrink with rank, e.g. rank 2 gives 660 and the
                                    // default 6 gives 380; capital-zoom labels get 15 and
                                    // village-zoom labels 1.
                                    placeNames.Add(new PlaceNameOSMModel()
                                    {
                                        name = name,
                                        x = x0,
                                        y = y0,
                                        size = (showOnLandZoom) ? 800 - rank * 70 : ((showInCapitalZoom) ? 15 : 1)
                                    });
                                }
                            }
                        }
                    }
                }
            }

            completion();
        }

        /// <summary>
        /// Strips accents, e.g. "São Paulo" becomes "Sao Paulo"; null passes through unchanged.
        /// </summary>
        public string CleanName(string name)
        {
            if (name == null)
            {
                return null;
            }

            var query =
                name.Normalize(System.Text.NormalizationForm.FormD) // split diacritics, etc.
                .ToCharArray() // convert to char array from IEnumerable<char>  
                .Select(c => new { c, uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) })
                .Where(a => a.uc != System.Globalization.UnicodeCategory.NonSpacingMark) // get rid of NonSpacingMarks
                .Select(a => a.c); // select out the char again

            string fixedString = new string(query.ToArray()).Normalize(System.Text.NormalizationForm.FormC); // recompose the remaining characters

            return fixedString;
        }
    }

    /// <summary>
    /// The same mesh layout as MeshModel, held in arrays.
    /// </summary>
    public class TileOSMMeshModelAsArrays
    {
        public Vector3[] verts;
        public int[] tris;
    }
}
