// Stand-in for Mapbox vector-tile-cs: Mapbox.VectorTile.Geometry.Point2d, one decoded geometry vertex.
namespace Mapbox.VectorTile.Geometry
{
    public struct Point2d<T>
    {
        public T X;
        public T Y;

        public Point2d(T x, T y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
