// Stand-in for Mapbox vector-tile-cs: Mapbox.VectorTile.ExtensionMethods (imported by the game, none of its members used;
// the class makes the namespace exist outside this assembly).
namespace Mapbox.VectorTile.ExtensionMethods
{
    public static class VectorTileExtensions
    {
    }
}
