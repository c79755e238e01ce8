/// <summary>
/// Three login outcomes; NONE is 0, so it is the enum's default value.
/// </summary>
public enum LogInError
{
    NONE,
    INVALID_LOGIN,
    UNKNOWN_ERROR
}
