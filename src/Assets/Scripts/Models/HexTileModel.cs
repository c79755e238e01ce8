using System.Collections.Generic;

// What the server knows about a 16x16 tile: its castles and forests.
public class HexTileModel
{
    public int tileX;
    public int tileY;
    public List<CastleModel> castles;
    public List<Point> forests;

    /// <summary>
    /// Both lists start empty and are never null, so callers can add to them directly.
    /// </summary>
    public HexTileModel(int tileX, int tileY)
    {
        this.tileX = tileX;
        this.tileY = tileY;
        castles = new List<CastleModel>();
        forests = new List<Point>();
    }
}
