/// <summary>Building numbers inside the Stronghold district.</summary>
public static class StrongholdBuildings
{
    /// <summary>
    /// Also 0 on hexes without a building, so always check the district too.
    /// </summary>
    public const int CASTLE = 0;
    public const int LIBRARY = 1;
    public const int SHOP = 3;
}
