/// <summary>District numbers of PlayerHexModel.district (-1 is "no building").</summary>
public static class Districts
{
    /// <summary>
    /// Only district 0 is named; HasBuilding counts any district of 0 or more.
    /// </summary>
    public const int Stronghold = 0;
}
