using System;
using System.Collections.Generic;

// The loaded world hexes, as cached on disk.
[Serializable]
public class WorldHexesModel
{
    /// <summary>
    /// Tile keys "tileX:tileY", as SetWorldHexTile writes them.
    /// </summary>
    public List<string> isTilePresent;
    public Dictionary<int, HexModel> hexModels;
}
