// Stand-in tile server (for the MapTiler/OpenMapTiles vector tile service): one feature of its map data, in lon/lat degrees.
using System.Collections.Generic;

namespace TileServer
{
    public class MapFeature
    {
        public string layer;
        /// <summary>"point", "line" or "polygon".</summary>
        public string type;
        public Dictionary<string, object> properties = new Dictionary<string, object>();
        /// <summary>point: one part of one [lon, lat]; line: one part; polygon: outer ring then holes.</summary>
        public List<List<double[]>> parts = new List<List<double[]>>();
    }
}
