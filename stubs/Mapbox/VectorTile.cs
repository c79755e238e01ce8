// Stand-in for Mapbox vector-tile-cs: Mapbox.VectorTile.VectorTile, a decoded Mapbox Vector Tile 2.x (protobuf Tile message).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mapbox.VectorTile
{
    public class VectorTile
    {
        private const int TILE_LAYERS = 3;

        private readonly List<VectorTileLayer> layers = new List<VectorTileLayer>();

        /// <param name="data">protobuf bytes of one tile (not gzipped)</param>
        /// <param name="validate">check every layer and feature against the spec while reading</param>
        public VectorTile(byte[] data, bool validate = true)
        {
            var reader = new PbfReader(data);
            while (reader.NextField())
            {
                if (reader.Tag == TILE_LAYERS && reader.WireType == PbfReader.WIRE_BYTES)
                {
                    int start, length;
                    reader.ReadBytesRange(out start, out length);
                    var layer = new VectorTileLayer(data, start, length, validate);
                    if (validate && GetLayer(layer.Name) != null)
                    {
                        throw new FormatException("duplicate layer name: " + layer.Name);
                    }
                    layers.Add(layer);
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        public ReadOnlyCollection<string> LayerNames()
        {
            return layers.ConvertAll(l => l.Name).AsReadOnly();
        }

        public VectorTileLayer GetLayer(string layerName)
        {
            return layers.Find(l => l.Name == layerName);
        }
    }
}
