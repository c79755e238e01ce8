using System;

// A castle on the map; id is "x_y".
[Serializable]
public class CastleModel
{
    public string id;
    public int x;
    public int y;
    public string ownerName;
    public long lastCaptureDate;

    // how long the owner has held it, in its two largest units: "2d 5h", "3h 12m", "4m 9s"
    public string GetCaptureDurationText(long currentSeconds)
    {
        // Clamped to zero, so a capture date after currentSeconds reads "0m 0s". Example: 3725
        // seconds held gives "1h 2m".
        TimeSpan held = TimeSpan.FromSeconds(Math.Max(0, currentSeconds - lastCaptureDate));
        if (held.Days > 0)
        {
            return held.Days + "d " + held.Hours + "h";
        }
        if (held.Hours > 0)
        {
            return held.Hours + "h " + held.Minutes + "m";
        }
        return held.Minutes + "m " + held.Seconds + "s";
    }
}
