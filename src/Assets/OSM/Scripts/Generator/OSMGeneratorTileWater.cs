/*
 * Builds a flat water mesh from the encoded bytes of one vector tile. ParsePbf walks the "water"
 * and "waterway" layers and decodes each polygon feature of a listed water class from its raw
 * command stream into closed rings. It groups those rings into clusters, in which the first ring
 * is an outer boundary and the rest are holes. Each cluster, minus holes whose bounding box is
 * small relative to tileSize, is passed to Triangulation.Triangulate. The resulting triangles are
 * appended to a single meshModel, with their indices shifted past the vertices already stored, and
 * completion is called once at the end.
 */
using System;
using System.Collections.Generic;
using Mapbox.VectorTile;
using Mapbox.VectorTile.Geometry;
using UnityEngine;

namespace PRISAREN.OSMMesh
{

    public class OSMGeneratorTileWater
    {

        /// <summary>
        /// Ids from the low three bits of a geometry command integer; any id other than these two
        /// ends the current ring.
        /// </summary>
        private const uint MOVE_TO_COMMAND = 1;
        private const uint LINE_TO_COMMAND = 2;

        /// <summary>
        /// Used only to set the size below which holes are dropped; vertices keep the tile's
        /// integer coordinate units.
        /// </summary>
        public int tileSize;
        public MeshModel meshModel;

        /// <summary>
        /// Runs synchronously and replaces meshModel on each call; a tile without matching water
        /// yields empty lists.
        /// </summary>
        public void ParsePbf(byte[] pbfBytes, Action completion)
        {

            // Create VectorTile object and parse pbfBytes

            VectorTile vectorTile = new VectorTile(pbfBytes, true);

            // Create new mesh
            meshModel = new MeshModel(null, null) {
                tris = new List<int>(),
                verts = new List<Vector3>()
            };

            // Create miscellaneous lists
            List<int> relative = new List<int>();
            // Points of the ring being decoded; after a ring closes this is replaced by a new
            // list, so the instance stored in coordinates is not modified later.
            List<Vector2> currentSection = new List<Vector2>();
            // Clusters of rings for the current feature: coordinates[c][0] is the outer ring and
            // coordinates[c][1..] are its holes.
            List<List<List<Vector2>>> coordinates = new List<List<List<Vector2>>>();
            // Holes kept for the cluster being triangulated; cleared and refilled for each
            // cluster.
            List<List<Vector2>> section = new List<List<Vector2>>();

            // Go through OSM layers
            foreach (string layerName in vectorTile.LayerNames())
            {

                // Check if it's water or waterway
                if (layerName == "water" || layerName == "waterway")
                {

                    // Get the layer
                    VectorTileLayer layer;
                    // A layer that fails to load is logged and skipped, so the rest of the tile
                    // still builds.
                    try { layer = vectorTile.GetLayer(layerName); }
                    catch 
                    { 
                        UnityEngine.Debug.LogWarning("[OSMGeneratorTileWater] layer could not be loaded");
                        continue;
                    }
                    
                    // Go through features
                    for (int j = 0; j < layer.FeatureCount(); j++) {

                        // Feature shortcut
                        VectorTileFeature feature = layer.GetFeature(j, null, 1.0f);

                        // Get the properties
                        Dictionary<string, object> props = feature.GetProperties();

                        // Check if class is water-ish
                        if (props.ContainsKey("class")) {

                            // Get value for class
                            string classValue = (string)feature.GetValue("class");

                            // Check if class is one of those we want
                            if (classValue == "ocean" || classValue == "lake" || classValue == "river" || classValue == "sea" || classValue == "canal") {

                                // Check if its a polygon
                                if (feature.GeometryType == GeomType.POLYGON)
                                {

                                    // Clear
                                    currentSection.Clear();
                                    // Rings and clusters are per feature, so a ring is never
                                    // grouped with another feature's outer ring.
                                    coordinates.Clear();

                                    // Turtle
                                    long xPrev = 0;
                                    // The cursor starts at the origin for each feature, since
                                    // coordinates are deltas from the previous point.
                                    long yPrev = 0;
                                    // Number of clusters opened so far; the current cluster is
                                    // coordinates[currentSectionLevel - 1].
                                    int currentSectionLevel = 0;
                                    // When true at ring close, the ring is appended to the current
                                    // cluster as a hole; when false, a new cluster is opened with
                                    // the ring as its outer boundary.
                                    bool isNewOuter = false;

                                    // Parse the extrimities
                                    for (int k = 0; k < feature.GeometryCommands.Count; k++)
                                    {

                                        // Command shortcut
                                        uint command = feature.GeometryCommands[k];

                                        // Command id and repeat
                                        uint commandId = (command & 0x7);
                                        // For example, 9 is MoveTo once, 18 is LineTo twice and 15
                                        // is id 7 once.
                                        uint commandRepeat = (command >> 3);

                                        // MoveTo command
                                        if (commandId == MOVE_TO_COMMAND)
                                        {
                                            for (int s = 0; s < commandRepeat; s++)
                                            {

                                                // x
                                                k++;
                                                // Zigzag decoding: 4 becomes 2 and 3 becomes -2;
                                                // negating the uint yields a long, so the delta is
                                                // signed.
                                                long x = (feature.GeometryCommands[k] >> 1) ^ (-(feature.GeometryCommands[k] & 1));
                                                xPrev += x;

                                                // y
                                                k++;
                                                long y = (feature.GeometryCommands[k] >> 1) ^ (-(feature.GeometryCommands[k] & 1));
                                                // y is subtracted so the tile's downward y axis
                                                // points up in the mesh.
                                                yPrev -= y;

                                                Vector2 point = new Vector2((float)xPrev, (float)yPrev);
                                                currentSection.Add(point);

                                                // If we just started a new outer we don't need to do the IsPointInPolygon stuff
                                                if (currentSectionLevel > 0)
                                                {
                                                    // Only the ring's starting point is tested, against
                                                    // the outer ring of the latest cluster; with no
                                                    // cluster yet the flag keeps its initial false, so
                                                    // the first kept ring of a feature always opens a
                                                    // cluster.
                                                    isNewOuter = Triangulation.IsPointInPolygon(point, coordinates[currentSectionLevel - 1][0]);
                                                }

                                            }
                                        }

                                        // LineTo command
                                        else if (commandId == LINE_TO_COMMAND)
                                        {
                                            // LineTo adds the following vertices of the ring; the
                                            // MoveTo point is its first vertex.
                                            for (int s = 0; s < commandRepeat; s++)
                                            {

                                                k++;
                                                long x = (feature.GeometryCommands[k] >> 1) ^ (-(feature.GeometryCommands[k] & 1));
                                                xPrev += x;
                                                k++;
                                                long y = (feature.GeometryCommands[k] >> 1) ^ (-(feature.GeometryCommands[k] & 1));
                                                yPrev -= y;

                                                currentSection.Add(new Vector2((float)xPrev, (float)yPrev));

                                            }

                                        }

                                        else
                                        {
                                            // Any other command id closes the ring; rings with
                                            // fewer than 3 points cannot enclose an area and are
                                            // dropped, though the list is still replaced.
                                            if (currentSection.Count >= 3)
                                            {
                                                if (!isNewOuter)
                                                {
                                                    currentSectionLevel++;
                                                    coordinates.Add(new List<List<Vector2>>());
                                                }
                                                // With the flag true this lands in the existing
                                                // cluster; otherwise it lands in the one just added.
                                                coordinates[currentSectionLevel - 1].Add(currentSection);
                                            }
                                            currentSection = new List<Vector2>();
                                        }

                                    }

                                    // Go through sections
                                    foreach (List<List<Vector2>> cluster in coordinates)
                                    {

                                        // Skip if empty
                                        if (cluster.Count == 0)
                                        {
                                            continue;
                                        }

                                        // Cleared rather than reallocated, so Triangulate receives
                                        // this same list instance for every cluster.
                                        section.Clear();

                                        // Go and prepare new clusters for Unity
                                        for (int i = 1; i < cluster.Count; i++)
                                        {

                                            // Check if interior ring is too small
                                            float minX = cluster[i][0].x;
                                            // Each hole ring is measured by its minimum and
                                            // maximum x and y, starting from its first point.
                                            float maxX = cluster[i][0].x;
                                            float minY = cluster[i][0].y;
                                            float maxY = cluster[i][0].y;
                                            foreach (Vector2 check in cluster[i])
                                            {
                                                if (check.x < minX)
                                                {
                                                    minX = check.x;
                                                }
                                                if (check.x > maxX)
                                                {
                                                    maxX = check.x;
                                                }
                                                if (check.y < minY)
                                                {
                                                    minY = check.y;
                                                }
                                                if (check.y > maxY)
                                                {
                                                    maxY = check.y;
                                                }
                                            }
                                            // A hole is dropped only when both its width and its
                                            // height are under tileSize / 50; with tileSize 4096
                                            // that limit is 81.92 units, so a 50 by 100 hole is
                                            // kept while a 50 by 60 one is not.
                                            if (maxX - minX < tileSize / 50f && maxY - minY < tileSize / 50f)
                                            {
                                                continue;
                                            }

                                            // Use a different variable
                                            section.Add(cluster[i]);

                                        }

                                        // Go and generate triangles
                                        List<int> _tris;
                                        List<Vector3> _verts;
                                        // The ring at index 0 is passed as the outer boundary
                                        // together with the filtered holes; _tris indexes into
                                        // _verts.
                                        Triangulation.Triangulate(cluster[0], section, out _tris, out _verts);

                                        // Add to model
                                        int verticesLength = meshModel.verts.Count;
                                        // The offset is the vertex count before appending: if 120
                                        // vertices are already stored, local indices 0, 1, 2
                                        // become 120, 121, 122.
                                        relative.Clear();
                                        foreach (int t in _tris)
                                        {
                                            relative.Add(t + verticesLength);
                                        }
                                        meshModel.tris.AddRange(relative);
                                        // Vertices are appended after the shifted indices, in the
                                        // same order the offset was computed against.
                                        meshModel.verts.AddRange(_verts);

                                    }

                                }

                            }

                        }

                    }

                }

            }

            // Done
            completion();

        }

    }

}
