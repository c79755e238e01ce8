// Stand-in for Mapbox vector-tile-cs: Mapbox.VectorTile.Geometry.GeomType (the MVT 2.x geometry types).
namespace Mapbox.VectorTile.Geometry
{
    public enum GeomType
    {
        UNKNOWN = 0,
        POINT = 1,
        LINESTRING = 2,
        POLYGON = 3
    }
}
