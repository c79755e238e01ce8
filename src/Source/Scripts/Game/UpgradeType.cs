/// <summary>
/// Two upgrade kinds; PROFIT_MULTIPLIER is 0, the enum's default value.
/// </summary>
public enum UpgradeType
{
    PROFIT_MULTIPLIER,
    ALL_PROFIT_MULTIPLIER
}
