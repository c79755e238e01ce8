/// <summary>
/// UI display modes, from normal play and runs to raid inspection.
/// </summary>
public enum DisplayMode
{
    NORMAL,
    RUN,
    OTHER_EMPIRE,
    PLACE_BUILDING,
    ONBOARDING,
    PRESTIGE,
    INSPECT_RAID
}
