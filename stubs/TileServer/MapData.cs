// Stand-in tile server (for the MapTiler/OpenMapTiles vector tile service): the map it serves, read from map.json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace TileServer
{
    /// <summary>
    /// Map data as layers of features (OpenMapTiles layer names: "transportation", "water", "place").
    /// map.json: { "layers": { name: [ { "properties": {...}, "point": [lon,lat] | "line": [[lon,lat]..] | "polygon": [[[lon,lat]..]..] } ] } }
    /// </summary>
    public class MapData
    {
        public List<MapFeature> features = new List<MapFeature>();

        public static MapData Parse(string json)
        {
            var data = new MapData();
            JObject root = JObject.Parse(json);
            foreach (JProperty layer in ((JObject)root["layers"]).Properties())
            {
                foreach (JObject f in (JArray)layer.Value)
                {
                    var feature = new MapFeature { layer = layer.Name };
                    var props = f["properties"] as JObject;
                    if (props != null)
                    {
                        foreach (JProperty p in props.Properties())
                        {
                            feature.properties[p.Name] = ((JValue)p.Value).Value;
                        }
                    }
                    if (f["point"] != null)
                    {
                        feature.type = "point";
                        feature.parts.Add(new List<double[]> { Coordinate(f["point"]) });
                    }
                    else if (f["line"] != null)
                    {
                        feature.type = "line";
                        feature.parts.Add(Ring((JArray)f["line"]));
                    }
                    else if (f["polygon"] != null)
                    {
                        feature.type = "polygon";
                        foreach (JArray ring in (JArray)f["polygon"])
                        {
                            feature.parts.Add(Ring(ring));
                        }
                    }
                    else
                    {
                        throw new FormatException("map feature without point, line or polygon in layer " + layer.Name);
                    }
                    data.features.Add(feature);
                }
            }
            return data;
        }

        /// <summary>The map.json shipped inside the stand-ins library.</summary>
        public static MapData LoadDefault()
        {
            // Tiles are cut from this one embedded map, not fetched from the MapTiler service, so
            // only what map.json holds ever appears and tiles anywhere else come out empty.
            using (Stream s = typeof(MapData).Assembly.GetManifestResourceStream("TileServer/map.json"))
            using (var reader = new StreamReader(s))
            {
                return Parse(reader.ReadToEnd());
            }
        }

        private static List<double[]> Ring(JArray coords)
        {
            var list = new List<double[]>();
            foreach (JToken c in coords)
            {
                list.Add(Coordinate(c));
            }
            return list;
        }

        private static double[] Coordinate(JToken c)
        {
            return new[] { (double)c[0], (double)c[1] };
        }
    }
}
