/// <summary>
/// Reasons a hex refuses a building; NONE means nothing refuses it.
/// </summary>
public enum NoPlacingReason
{
    NONE,
    WATER,
    FOREST,
    NO_OWNERSHIP,
    OCCUPIED,
    RUINS,
    CASTLE,
    SETTLEMENT_NEEDS_SPACE,
    CURRENT_LOCATION
}
