using System;

// The chest placed near the settlement.
[Serializable]
public class ChestModel
{
    /// <summary>
    /// Saved with its HexModel, so both flags persist in the world hexes cache.
    /// </summary>
    public bool isOpen;
    public bool isExplained;
}
