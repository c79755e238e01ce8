using System;

/// <summary>
/// The game clock: the device's time, in epoch time.
/// </summary>
public class ClockManager : BaseManager
{
    private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    // The device's time when the app started; from there the clock runs with the app's real time.
    private static readonly long startMilliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)(UnityEngine.Time.realtimeSinceStartup * 1000);

    public long totalMilliseconds
    {
        get { return startMilliseconds + (long)(UnityEngine.Time.realtimeSinceStartup * 1000); }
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
