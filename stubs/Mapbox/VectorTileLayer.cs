// Stand-in for Mapbox vector-tile-cs: Mapbox.VectorTile.VectorTileLayer, one protobuf Layer message (name, keys, values, extent, features).
using System;
using System.Collections.Generic;

namespace Mapbox.VectorTile
{
    public class VectorTileLayer
    {
        private const int LAYER_NAME = 1;
        private const int LAYER_FEATURES = 2;
        private const int LAYER_KEYS = 3;
        private const int LAYER_VALUES = 4;
        private const int LAYER_EXTENT = 5;
        private const int LAYER_VERSION = 15;

        private readonly byte[] data;
        private readonly List<int> featureStarts = new List<int>();
        private readonly List<int> featureLengths = new List<int>();
        private readonly bool validate;

        public string Name { get; set; }
        public ulong Version { get; set; }
        public ulong Extent { get; set; }
        public List<string> Keys { get; private set; }
        public List<object> Values { get; private set; }

        internal VectorTileLayer(byte[] data, int start, int length, bool validate)
        {
            this.data = data;
            this.validate = validate;
            Version = 1;
            Extent = 4096;
            Keys = new List<string>();
            Values = new List<object>();

            var reader = new PbfReader(data, start, length);
            bool hasVersion = false;
            while (reader.NextField())
            {
                switch (reader.Tag)
                {
                    case LAYER_NAME:
                        Name = reader.ReadString();
                        break;
                    case LAYER_FEATURES:
                        int fs, fl;
                        reader.ReadBytesRange(out fs, out fl);
                        featureStarts.Add(fs);
                        featureLengths.Add(fl);
                        break;
                    case LAYER_KEYS:
                        Keys.Add(reader.ReadString());
                        break;
                    case LAYER_VALUES:
                        int vs, vl;
                        reader.ReadBytesRange(out vs, out vl);
                        Values.Add(ReadValue(new PbfReader(data, vs, vl)));
                        break;
                    case LAYER_EXTENT:
                        Extent = reader.ReadVarint();
                        break;
                    case LAYER_VERSION:
                        Version = reader.ReadVarint();
                        hasVersion = true;
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            if (validate)
            {
                if (string.IsNullOrEmpty(Name)) { throw new FormatException("layer without a name"); }
                if (!hasVersion || Version < 1 || Version > 2) { throw new FormatException("layer " + Name + ": unsupported version " + Version); }
                if (Extent == 0) { throw new FormatException("layer " + Name + ": extent 0"); }
            }
        }

        public int FeatureCount()
        {
            return featureStarts.Count;
        }

        /// <param name="clipBuffer">kept for the geometry of the feature (null: no clipping)</param>
        /// <param name="scale">factor applied to decoded geometry coordinates</param>
        public VectorTileFeature GetFeature(int feature, uint? clipBuffer = null, float scale = 1.0f)
        {
            return new VectorTileFeature(this, data, featureStarts[feature], featureLengths[feature], clipBuffer, scale, validate);
        }

        // Value message: one of string(1), float(2), double(3), int64(4), uint64(5), sint64(6), bool(7)
        private static object ReadValue(PbfReader reader)
        {
            object value = null;
            while (reader.NextField())
            {
                switch (reader.Tag)
                {
                    case 1: value = reader.ReadString(); break;
                    case 2: value = reader.ReadFloat(); break;
                    case 3: value = reader.ReadDouble(); break;
                    case 4: value = (long)reader.ReadVarint(); break;
                    case 5: value = reader.ReadVarint(); break;
                    case 6: value = reader.ReadSVarint(); break;
                    case 7: value = reader.ReadVarint() != 0; break;
                    default: reader.Skip(); break;
                }
            }
            return value;
        }
    }
}
