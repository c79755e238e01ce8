public enum TerrainType
{
    /// <summary>
    /// Value 0, so a TerrainType left unset reads as Plains.
    /// </summary>
    Plains,
    Water,
    Ruins
}
