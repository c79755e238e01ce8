// Stand-in for Mapbox vector-tile-cs: Mapbox.VectorTile.VectorTileFeature, one protobuf Feature message (id, tags, type, geometry commands).
using System;
using System.Collections.Generic;
using Mapbox.VectorTile.Geometry;

namespace Mapbox.VectorTile
{
    public class VectorTileFeature
    {
        private const int FEATURE_ID = 1;
        private const int FEATURE_TAGS = 2;
        private const int FEATURE_TYPE = 3;
        private const int FEATURE_GEOMETRY = 4;

        private const uint CMD_MOVE_TO = 1;
        private const uint CMD_LINE_TO = 2;
        private const uint CMD_CLOSE_PATH = 7;

        private readonly uint? clipBuffer;
        private readonly float scale;

        public ulong Id { get; set; }
        public VectorTileLayer Layer { get; private set; }
        public GeomType GeometryType { get; set; }
        /// <summary>Raw geometry stream: command integers (id | count &lt;&lt; 3) followed by zigzag-encoded deltas.</summary>
        public List<uint> GeometryCommands { get; set; }
        public List<int> Tags { get; set; }

        internal VectorTileFeature(VectorTileLayer layer, byte[] data, int start, int length, uint? clipBuffer, float scale, bool validate)
        {
            Layer = layer;
            this.clipBuffer = clipBuffer;
            this.scale = scale;
            GeometryCommands = new List<uint>();
            Tags = new List<int>();

            var reader = new PbfReader(data, start, length);
            while (reader.NextField())
            {
                switch (reader.Tag)
                {
                    case FEATURE_ID:
                        Id = reader.ReadVarint();
                        break;
                    case FEATURE_TAGS:
                        foreach (uint t in reader.ReadPackedUInt32()) { Tags.Add((int)t); }
                        break;
                    case FEATURE_TYPE:
                        GeometryType = (GeomType)(int)reader.ReadVarint();
                        break;
                    case FEATURE_GEOMETRY:
                        GeometryCommands.AddRange(reader.ReadPackedUInt32());
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            if (validate)
            {
                if (Tags.Count % 2 != 0) { throw new FormatException("feature tags must come in key/value pairs"); }
                for (int i = 0; i < Tags.Count; i += 2)
                {
                    if (Tags[i] < 0 || Tags[i] >= layer.Keys.Count) { throw new FormatException("feature tag key index out of range"); }
                    if (Tags[i + 1] < 0 || Tags[i + 1] >= layer.Values.Count) { throw new FormatException("feature tag value index out of range"); }
                }
                if (GeometryType == GeomType.UNKNOWN) { throw new FormatException("feature of unknown geometry type"); }
                Geometry();
            }
        }

        public Dictionary<string, object> GetProperties()
        {
            var properties = new Dictionary<string, object>();
            for (int i = 0; i + 1 < Tags.Count; i += 2)
            {
                properties[Layer.Keys[Tags[i]]] = Layer.Values[Tags[i + 1]];
            }
            return properties;
        }

        /// <summary>The value of a property, or null when the feature does not carry it.</summary>
        public object GetValue(string key)
        {
            for (int i = 0; i + 1 < Tags.Count; i += 2)
            {
                if (Layer.Keys[Tags[i]] == key)
                {
                    return Layer.Values[Tags[i + 1]];
                }
            }
            return null;
        }

        /// <summary>
        /// Decodes the command stream: MoveTo starts a part, LineTo extends it, ClosePath closes a ring
        /// (its first vertex is repeated). Cursor deltas are zigzag-encoded and accumulate over the whole
        /// feature. Coordinates are in tile units (0..Extent) times the feature's scale; with a clip buffer,
        /// parts lying wholly outside the tile plus buffer are dropped.
        /// </summary>
        public List<List<Point2d<float>>> Geometry()
        {
            // Unlike the library's generic Geometry<T>, this stub always decodes to float points,
            // using the clip buffer and scale given to GetFeature.
            var parts = new List<List<Point2d<float>>>();
            List<Point2d<float>> current = null;
            long cx = 0, cy = 0;
            int i = 0;
            while (i < GeometryCommands.Count)
            {
                uint command = GeometryCommands[i++];
                uint id = command & 0x7;
                uint count = command >> 3;
                if (id == CMD_MOVE_TO || id == CMD_LINE_TO)
                {
                    if (count == 0) { throw new FormatException("geometry command with count 0"); }
                    if (id == CMD_LINE_TO && current == null) { throw new FormatException("LineTo before MoveTo"); }
                    if (id == CMD_MOVE_TO && GeometryType != GeomType.POINT && count != 1) { throw new FormatException("MoveTo of a line or polygon must have count 1"); }
                    if (id == CMD_LINE_TO && GeometryType == GeomType.POINT) { throw new FormatException("LineTo in a point feature"); }
                    if (i + 2 * count > GeometryCommands.Count) { throw new FormatException("geometry command runs past the stream"); }
                    for (int c = 0; c < count; c++)
                    {
                        uint px = GeometryCommands[i++];
                        uint py = GeometryCommands[i++];
                        cx += (px >> 1) ^ -(long)(px & 1);
                        cy += (py >> 1) ^ -(long)(py & 1);
                        if (id == CMD_MOVE_TO)
                        {
                            current = new List<Point2d<float>>();
                            parts.Add(current);
                        }
                        current.Add(new Point2d<float>(cx * scale, cy * scale));
                    }
                }
                else if (id == CMD_CLOSE_PATH)
                {
                    if (GeometryType != GeomType.POLYGON) { throw new FormatException("ClosePath outside a polygon"); }
                    if (current == null || current.Count < 3) { throw new FormatException("ClosePath of a ring with fewer than 3 vertices"); }
                    current.Add(current[0]);
                }
                else
                {
                    throw new FormatException("unknown geometry command " + id);
                }
            }

            // Unlike vector-tile-cs, which cuts lines and polygons at the tile-plus-buffer edge,
            // this stub only drops a part whose vertices all lie beyond one side and keeps a
            // crossing part whole. Example: extent 4096, buffer 64 and scale 1 give min -64 and
            // max 4160, so a ring with every X above 4160 is removed, while one spanning X 4000 to
            // 5000 stays unchanged.
            if (clipBuffer.HasValue)
            {
                float min = -(float)clipBuffer.Value * scale;
                float max = ((float)Layer.Extent + clipBuffer.Value) * scale;
                parts.RemoveAll(part => part.TrueForAll(p => p.X < min) || part.TrueForAll(p => p.X > max) ||
                                        part.TrueForAll(p => p.Y < min) || part.TrueForAll(p => p.Y > max));
            }
            return parts;
        }
    }
}
