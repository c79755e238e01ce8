/// <summary>
/// Which kind of build is running: release, debug or internal.
/// </summary>
public enum BuildType
{
    RELEASE,
    DEBUG,
    INTERNAL
}
