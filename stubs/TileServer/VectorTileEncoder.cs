// Stand-in tile server (for the MapTiler/OpenMapTiles vector tile service): encodes Mapbox Vector Tile 2.x tiles from its map data.
using System;
using System.Collections.Generic;

namespace TileServer
{
    /// <summary>
    /// Cuts tile z/x/y (slippy map numbering) out of the map data: projects lon/lat to Web Mercator tile
    /// units (0..extent, y down), clips lines and polygons to the tile plus a buffer, keeps points inside
    /// the tile, and writes the protobuf Tile message (one Layer per map layer that has features there).
    /// </summary>
    public static class VectorTileEncoder
    {
        const uint MOVE_TO = 1, LINE_TO = 2, CLOSE_PATH = 7;

        /// <summary>
        /// Every zoom cuts the same full-detail features: nothing is simplified or left out by zoom
        /// level, as it is in OpenMapTiles tiles.
        /// </summary>
        public static byte[] Encode(MapData data, int z, int x, int y, uint extent = 4096, int buffer = 64)
        {
            var layerOrder = new List<string>();
            var layerFeatures = new Dictionary<string, List<KeyValuePair<MapFeature, List<uint>>>>();
            double min = -buffer, max = extent + buffer;

            foreach (MapFeature feature in data.features)
            {
                var tileParts = new List<List<long[]>>();
                foreach (List<double[]> part in feature.parts)
                {
                    var projected = part.ConvertAll(c => Project(c[0], c[1], z, x, y, extent));
                    if (feature.type == "point")
                    {
                        double[] p = projected[0];
                        if (p[0] >= 0 && p[0] <= extent && p[1] >= 0 && p[1] <= extent)
                        {
                            tileParts.Add(new List<long[]> { Round(p) });
                        }
                    }
                    else if (feature.type == "line")
                    {
                        foreach (List<double[]> piece in ClipLine(projected, min, max))
                        {
                            List<long[]> q = Quantize(piece, false);
                            if (q.Count >= 2) { tileParts.Add(q); }
                        }
                    }
                    else
                    {
                        bool outer = part == feature.parts[0];
                        List<long[]> q = Quantize(ClipRing(projected, min, max), true);
                        if (q.Count < 3 || SignedArea(q) == 0)
                        {
                            if (outer) { break; } // outer ring gone: so is the polygon
                            continue;
                        }
                        // MVT 2: exterior rings positive area in tile coordinates (y down), interior rings negative
                        if ((SignedArea(q) > 0) != outer) { q.Reverse(); }
                        tileParts.Add(q);
                    }
                }
                if (tileParts.Count == 0) { continue; }

                List<uint> geometry = feature.type == "point" ? PointGeometry(tileParts)
                                    : PathGeometry(tileParts, feature.type != "line");
                if (!layerFeatures.ContainsKey(feature.layer))
                {
                    layerOrder.Add(feature.layer);
                    layerFeatures[feature.layer] = new List<KeyValuePair<MapFeature, List<uint>>>();
                }
                layerFeatures[feature.layer].Add(new KeyValuePair<MapFeature, List<uint>>(feature, geometry));
            }

            var tile = new PbfWriter();
            foreach (string name in layerOrder)
            {
                tile.WriteBytesField(3, EncodeLayer(name, layerFeatures[name], extent));
            }
            return tile.ToArray();
        }

        /// <summary>lon/lat degrees to tile units of tile z/x/y (Web Mercator, y growing southwards).</summary>
        public static double[] Project(double lon, double lat, int z, int x, int y, uint extent)
        {
            double n = Math.Pow(2, z);
            double latRad = lat * Math.PI / 180.0;
            double worldX = (lon + 180.0) / 360.0 * n;
            double worldY = (1.0 - Math.Log(Math.Tan(latRad) + 1.0 / Math.Cos(latRad)) / Math.PI) / 2.0 * n;
            return new[] { (worldX - x) * extent, (worldY - y) * extent };
        }

        static byte[] EncodeLayer(string name, List<KeyValuePair<MapFeature, List<uint>>> features, uint extent)
        {
            var keys = new List<string>();
            var values = new List<object>();
            var layer = new PbfWriter();
            layer.WriteVarintField(15, 2);
            layer.WriteStringField(1, name);
            ulong id = 1;
            foreach (var pair in features)
            {
                var tags = new List<uint>();
                foreach (var prop in pair.Key.properties)
                {
                    if (prop.Value == null) { continue; }
                    int k = keys.IndexOf(prop.Key);
                    if (k < 0) { keys.Add(prop.Key); k = keys.Count - 1; }
                    int v = values.FindIndex(o => o.Equals(prop.Value));
                    if (v < 0) { values.Add(prop.Value); v = values.Count - 1; }
                    tags.Add((uint)k);
                    tags.Add((uint)v);
                }
                var f = new PbfWriter();
                f.WriteVarintField(1, id++);
                if (tags.Count > 0) { f.WritePackedField(2, tags); }
                f.WriteVarintField(3, pair.Key.type == "point" ? 1UL : pair.Key.type == "line" ? 2UL : 3UL);
                f.WritePackedField(4, pair.Value);
                layer.WriteBytesField(2, f.ToArray());
            }
            foreach (string key in keys)
            {
                layer.WriteStringField(3, key);
            }
            foreach (object value in values)
            {
                var v = new PbfWriter();
                if (value is string) { v.WriteStringField(1, (string)value); }
                else if (value is bool) { v.WriteVarintField(7, (bool)value ? 1UL : 0UL); }
                else if (value is double || value is float) { v.WriteDoubleField(3, Convert.ToDouble(value)); }
                else { v.WriteSVarintField(6, Convert.ToInt64(value)); }
                layer.WriteBytesField(4, v.ToArray());
            }
            layer.WriteVarintField(5, extent);
            return layer.ToArray();
        }

        static List<uint> PointGeometry(List<List<long[]>> parts)
        {
            var g = new List<uint> { Command(MOVE_TO, parts.Count) };
            long cx = 0, cy = 0;
            foreach (var part in parts) { AddDelta(g, part[0], ref cx, ref cy); }
            return g;
        }

        // Lines, or polygon rings (closed): each part a MoveTo, a LineTo over the rest of its points.
        static List<uint> PathGeometry(List<List<long[]>> parts, bool closed)
        {
            var g = new List<uint>();
            long cx = 0, cy = 0;
            foreach (var part in parts)
            {
                g.Add(Command(MOVE_TO, 1));
                AddDelta(g, part[0], ref cx, ref cy);
                g.Add(Command(LINE_TO, part.Count - 1));
                for (int i = 1; i < part.Count; i++) { AddDelta(g, part[i], ref cx, ref cy); }
                if (closed) { g.Add(Command(CLOSE_PATH, 1)); }
            }
            return g;
        }

        static uint Command(uint id, int count)
        {
            return (id & 0x7) | ((uint)count << 3);
        }

        static void AddDelta(List<uint> g, long[] p, ref long cx, ref long cy)
        {
            long dx = p[0] - cx, dy = p[1] - cy;
            g.Add((uint)((dx << 1) ^ (dx >> 63)));
            g.Add((uint)((dy << 1) ^ (dy >> 63)));
            cx = p[0];
            cy = p[1];
        }

        static long[] Round(double[] p)
        {
            return new[] { (long)Math.Round(p[0]), (long)Math.Round(p[1]) };
        }

        /// <summary>Rounds to integer tile units, dropping repeated vertices (and a ring's closing vertex).</summary>
        static List<long[]> Quantize(List<double[]> points, bool ring)
        {
            var list = new List<long[]>();
            foreach (double[] p in points)
            {
                long[] q = Round(p);
                if (list.Count == 0 || list[list.Count - 1][0] != q[0] || list[list.Count - 1][1] != q[1]) { list.Add(q); }
            }
            if (ring && list.Count > 1 && list[0][0] == list[list.Count - 1][0] && list[0][1] == list[list.Count - 1][1])
            {
                list.RemoveAt(list.Count - 1);
            }
            return list;
        }

        static long SignedArea(List<long[]> ring)
        {
            long sum = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                long[] a = ring[i], b = ring[(i + 1) % ring.Count];
                sum += a[0] * b[1] - b[0] * a[1];
            }
            return sum;
        }

        /// <summary>Liang-Barsky clipping of each segment; consecutive kept segments join into one piece.</summary>
        static List<List<double[]>> ClipLine(List<double[]> line, double min, double max)
        {
            var pieces = new List<List<double[]>>();
            List<double[]> current = null;
            for (int i = 0; i + 1 < line.Count; i++)
            {
                double[] a = line[i], b = line[i + 1];
                double t0 = 0, t1 = 1, dx = b[0] - a[0], dy = b[1] - a[1];
                if (!ClipT(-dx, a[0] - min, ref t0, ref t1) || !ClipT(dx, max - a[0], ref t0, ref t1) ||
                    !ClipT(-dy, a[1] - min, ref t0, ref t1) || !ClipT(dy, max - a[1], ref t0, ref t1))
                {
                    current = null;
                    continue;
                }
                var start = new[] { a[0] + t0 * dx, a[1] + t0 * dy };
                var end = new[] { a[0] + t1 * dx, a[1] + t1 * dy };
                if (current == null || t0 > 0)
                {
                    current = new List<double[]> { start };
                    pieces.Add(current);
                }
                current.Add(end);
                if (t1 < 1) { current = null; }
            }
            return pieces;
        }

        static bool ClipT(double p, double q, ref double t0, ref double t1)
        {
            if (p == 0) { return q >= 0; }
            double r = q / p;
            if (p < 0) { if (r > t1) { return false; } if (r > t0) { t0 = r; } }
            else { if (r < t0) { return false; } if (r < t1) { t1 = r; } }
            return true;
        }

        /// <summary>Sutherland-Hodgman clipping of a ring against the square [min, max]².</summary>
        static List<double[]> ClipRing(List<double[]> ring, double min, double max)
        {
            var output = ring;
            for (int edge = 0; edge < 4; edge++)
            {
                var input = output;
                output = new List<double[]>();
                for (int i = 0; i < input.Count; i++)
                {
                    double[] cur = input[i], prev = input[(i + input.Count - 1) % input.Count];
                    bool curIn = Inside(cur, edge, min, max), prevIn = Inside(prev, edge, min, max);
                    if (curIn)
                    {
                        if (!prevIn) { output.Add(Cross(prev, cur, edge, min, max)); }
                        output.Add(cur);
                    }
                    else if (prevIn)
                    {
                        output.Add(Cross(prev, cur, edge, min, max));
                    }
                }
                if (output.Count == 0) { break; }
            }
            return output;
        }

        static bool Inside(double[] p, int edge, double min, double max)
        {
            switch (edge)
            {
                case 0: return p[0] >= min;
                case 1: return p[0] <= max;
                case 2: return p[1] >= min;
                default: return p[1] <= max;
            }
        }

        static double[] Cross(double[] a, double[] b, int edge, double min, double max)
        {
            bool vertical = edge < 2;
            double bound = (edge == 0 || edge == 2) ? min : max;
            double t = vertical ? (bound - a[0]) / (b[0] - a[0]) : (bound - a[1]) / (b[1] - a[1]);
            return new[] { a[0] + t * (b[0] - a[0]), a[1] + t * (b[1] - a[1]) };
        }
    }
}
