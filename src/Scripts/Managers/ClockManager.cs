using System;

/// <summary>
/// The game clock: the device's time, in epoch time.
/// </summary>
public class ClockManager : BaseManager
{
    private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public long totalMilliseconds
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }

    public new long seconds
    {
        get { return totalMilliseconds / 1000; }
    }

    public ClockManager()
    {
    }

    public override void Init(Action onInit)
    {
        onInit();
    }

    public override void Update()
    {
    }

    public static DateTime SecondsToDateTime(long seconds)
    {
        return epoch.AddSeconds(seconds);
    }

    public static DateTime LocalSecondsToDateTime(long seconds)
    {
        return SecondsToDateTime(seconds).ToLocalTime();
    }
}
