/*
 * Builds a flat road mesh from the encoded bytes of one vector tile. ParsePbf decodes the tile and
 * keeps line features whose class passes a zoom-dependent filter. It turns every straight segment
 * of each line into a four-vertex quad whose width depends on the class. It then writes matching
 * triangle indices into meshModel and calls completion. Geometry is read directly from the raw
 * command stream, with y flipped so that tile rows growing downward become an upward axis. Each
 * call replaces meshModel, so callers should read it inside or after completion.
 */
using System;
using System.Collections.Generic;
using Mapbox.VectorTile;
using Mapbox.VectorTile.Geometry;
using UnityEngine;

namespace PRISAREN.OSMMesh
{

    public class OSMGeneratorTileRoads
    {

        /// <summary>
        /// Command ids as stored in the low three bits of each geometry command integer; any other
        /// id, such as ClosePath, is ignored by the parsing loop below.
        /// </summary>
        private const uint MOVE_TO_COMMAND = 1;
        private const uint LINE_TO_COMMAND = 2;

        /// <summary>
        /// Only scales road half-widths; vertex positions stay in the tile's own integer coordinate
        /// units.
        /// </summary>
        public int tileSize;
        public MeshModel meshModel;

        /// <summary>
        /// Runs synchronously: completion is invoked at the end of this same call, and a tile with
        /// no matching roads still yields a model with empty vertex and triangle lists.
        /// </summary>
        public void ParsePbf(byte[] pbfBytes, int zoom, Action completion)
        {

            // Create VectorTile object and parse pbfBytes
            VectorTile vectorTile = new VectorTile(pbfBytes, true);

            // Create new mesh
            meshModel = new MeshModel(null, null);

            // Vertices list shortcut
            List<Vector3> vertices = new List<Vector3>();

            // Go through OSM layers
            foreach (string layerName in vectorTile.LayerNames())
            {

                // Get the layer
                VectorTileLayer layer = vectorTile.GetLayer(layerName);

                // Go through features
                for (int j = 0; j < layer.FeatureCount(); j++) 
                {

                    // Feature shortcut
                    VectorTileFeature feature = layer.GetFeature(j, null, 1.0f);

                    // Get the properties
                    Dictionary<string, object> props = feature.GetProperties();

                    // Check if class is highway-ish
                    if (props.ContainsKey("class"))
                    {

                        // Get value for class
                        string classValue = (string)feature.GetValue("class");

                        // Check whether to include road based on class and zoom
                        if ( classValue == "motorway" ||
                             ( classValue == "trunk" && zoom >= 8 ) ||
                             ( classValue == "primary" && zoom >= 10 ) ||
                             ( classValue == "secondary" && zoom >= 12 ) ||
                             ( classValue == "tertiary" && zoom >= 12 ) ||
                             ( classValue == "unclassified" && zoom >= 12 ) ||
                             ( classValue == "residential" && zoom >= 12 ) ||
                             ( classValue == "service" && zoom >= 12 ) ||
                             ( classValue == "minor" && zoom >= 12 ) ||
                             ( classValue == "path" && zoom >= 12 ) ||
                             ( classValue == "pedestrian" && zoom >= 12 ) ||
                             ( classValue == "cycleway" && zoom >= 12 ) ||
                             ( classValue == "footway" && zoom >= 12 ) )
                        {

                            // Polygons and points in a matching class are skipped; only line
                            // geometry becomes road quads.
                            if (feature.GeometryType == GeomType.LINESTRING)
                            {

                                // Size
                                float size = tileSize * 0.0008f;
                                // Half-width of the quad; with tileSize 1000 a motorway gets 1.8
                                // on each side of the centre line (3.6 in total), while every
                                // class not named below keeps 0.8.
                                if (classValue == "motorway")
                                {
                                    size = tileSize * 0.0018f;
                                }
                                else if (classValue == "trunk")
                                {
                                    size = tileSize * 0.0016f;
                                }
                                else if (classValue == "primary")
                                {
                                    size = tileSize * 0.0014f;
                                }
                                else if (classValue == "secondary")
                                {
                                    size = tileSize * 0.0012f;
                                }
                                else if (classValue == "tertiary")
                                {
                                    size = tileSize * 0.0010f;
                                }

                                // Parse the extrimities
                                long xPrev = 0;
                                // The cursor is per feature: coordinates in the command stream are
                                // deltas from the previous point, starting at the origin.
                                long yPrev = 0;
                                for (int i = 0; i < feature.GeometryCommands.Count; i++)
                                {

                                    // Commande shortcut
                                    uint command = feature.GeometryCommands[i];

                                    // Command id and repeat
                                    uint commandId = (command & 0x7);
                                    // A command integer packs id and count as id | count << 3; for
                                    // example 9 gives MoveTo once and 18 gives LineTo twice.
                                    uint commandRepeat = (command >> 3);

                                    // MoveTo command
                                    if (commandId == MOVE_TO_COMMAND)
                                    {
                                        // MoveTo only moves the cursor, starting a new line part
                                        // without producing geometry.
                                        for (int k = 0; k < commandRepeat; k++)
                                        {
                                            i++;
                                            // Zigzag-decodes the parameter: (v >> 1) ^ -(v & 1)
                                            // maps 4 to 2 and 3 to -2; negating the uint promotes
                                            // it to long, so the result is signed.
                                            long x = (feature.GeometryCommands[i] >> 1) ^ (-(feature.GeometryCommands[i] & 1));
                                            i++;
                                            long y = (feature.GeometryCommands[i] >> 1) ^ (-(feature.GeometryCommands[i] & 1));
                                            xPrev += x;
                                            // y is subtracted so the tile's downward y axis points
                                            // up in the mesh.
                                            yPrev -= y;
                                        }
                                    }

                                    // LineTo command
                                    else if (commandId == LINE_TO_COMMAND)
                                    {

                                        // Each LineTo parameter pair is one segment from the
                                        // cursor to the cursor plus the delta.
                                        for (int k = 0; k < commandRepeat; k++)
                                        {
                                            i++;
                                            long x = (feature.GeometryCommands[i] >> 1) ^ (-(feature.GeometryCommands[i] & 1));
                                            i++;
                                            long y = (feature.GeometryCommands[i] >> 1) ^ (-(feature.GeometryCommands[i] & 1));

                                            Vector2 from = new Vector2((float)xPrev, (float)yPrev);
                                            Vector2 to = new Vector2((float)(xPrev + x), (float)(yPrev - y));
                                            Vector2 fromToDifference = to - from;
                                            // Rotates the segment direction by 90 degrees; after
                                            // Normalize and scaling by size it offsets both long
                                            // edges of the quad. A zero-length segment normalizes
                                            // to the zero vector in Unity, giving a degenerate
                                            // quad.
                                            Vector2 normal = new Vector2(-fromToDifference.y, fromToDifference.x);
                                            normal.Normalize();
                                            normal *= size;
                                            // Vertex order matters for the triangles below:
                                            // vertices 0 and 3 lie on the +normal side, 1 and 2 on
                                            // the -normal side; each Vector2 converts to a Vector3
                                            // with z 0.
                                            vertices.Add(from + normal);
                                            vertices.Add(from - normal);
                                            vertices.Add(to - normal);
                                            vertices.Add(to + normal);

                                            // Advancing the cursor after emitting the quad makes
                                            // consecutive segments start where the previous one
                                            // ended.
                                            xPrev += x;
                                            yPrev -= y;

                                        }

                                    }

                                }

                            }

                        }

                    }

                }

            }
            
            // Give them to the model
            meshModel.verts = vertices;

            // Make triangles
            meshModel.tris = new List<int>();
            // Vertices come in groups of four per segment, so the loop steps by 4 and the vertex
            // count is always a multiple of 4.
            for (int i = 0; i < vertices.Count; i += 4)
            {
                // Two triangles per quad, (0,2,1) and (0,3,2), wound the same way; for the second
                // quad (i = 4) this adds 4,6,5 and 4,7,6.
                meshModel.tris.Add(i);
                meshModel.tris.Add(i + 2);
                meshModel.tris.Add(i + 1);
                meshModel.tris.Add(i);
                meshModel.tris.Add(i + 3);
                meshModel.tris.Add(i + 2);
            }

            // Done
            completion();

        }

    }

}
