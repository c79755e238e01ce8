/*
 * Stores one recorded run: the hexes it crossed and surrounded, its GPS points, splits, coins and
 * display statistics. It also derives the values shown in the UI: unit conversions, pace,
 * hour/minute/second parts, a geographic center, spread and bounds, and formatted text. From the
 * conversions, distanceRun is in metres, averageSpeed in metres per second and duration in
 * seconds. Validate replaces null lists, and it must run before the count and geometry properties
 * are read because they dereference those lists. Move shifts the hex coordinates as a whole.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RunSummaryModel
{
    /// <summary>
    /// Kilometres in one mile; distances in km are divided by it, and paces per km are multiplied
    /// by it.
    /// </summary>
    public const float KILOMETER_PER_MILES = 1.609f;
    public bool requireSend = false;
    public string                   playerId;
    public int                      runSeed;
    public string targetPlayerId;
    public BigInteger               coinsCollected;
    public List<Point>              castlesClaimed;
    public int                      crateCount;
    public bool isCheating;
    public bool isAdmittedCheating;

    public List<Point>              hexSurrounded;
    public List<RunHexModel>        runHexPath;

    // Rundata
    public List<RunPointModel>      actualRun;

    // Splits data
    public bool 					empirialSplits;
    public List<int>                splits;
    
    //display
    public long                     startDate;
    public float                    calloriesBurned;
    public float                    distanceRun;
    public int                      duration;
    public float                    averageSpeed;
    public float                    maxSpeed;

    public RunSummaryModel() { }

    public bool isRaid { get { return !string.IsNullOrEmpty(targetPlayerId); } }
    /// <summary>
    /// Returns 0 when no hexes were affected, so an empty run does not divide by zero.
    /// </summary>
    public BigInteger coinPerHex { get { return hexesAffectedCount == 0 ? 0 : coinsCollected / hexesAffectedCount; } }
    public int hexesAffectedCount { get { return runHexPath.Count + hexSurrounded.Count; } }
    public int hexesCount { get { return runHexPath.Count + hexSurrounded.Count; } }
    public float hexPerSeconds { get { return (float) runHexPath.Count / duration; } }
    /// <summary>
    /// Splits duration into parts. For 3725 s: hours 3725/3600 = 1, minutes 62 - 60 = 2, seconds
    /// 3725 - 120 - 3600 = 5.
    /// </summary>
    public int                      secondDuration { get { return duration - minuteDuration * 60 - hourDuration * 3600; } }
    public int                      minuteDuration { get { return duration / 60 - hourDuration * 60; } }
    public int                      hourDuration { get { return duration / 3600; } }

    public float distanceInKM { get { return distanceRun / 1000; } }
    public float distanceInMiles { get { return distanceInKM / KILOMETER_PER_MILES; } }
    public float                    averageSpeedKMPerHour { get { return averageSpeed * 3.6f; } }
    public float                    averageSpeedMilesPerHour { get { return averageSpeed * 3.6f / KILOMETER_PER_MILES; } }

    /// <summary>
    /// Seconds per kilometre, with distances under 0.0001 km treated as zero. Example: 1800 s over
    /// 5 km gives 360.
    /// </summary>
    public int pace { get { return Mathf.Abs(distanceInKM) < 0.0001f ? 0 : (int) (duration / distanceInKM); } }
    /// <summary>
    /// Seconds per mile: a pace of 360 becomes (int)(360 × 1.609) = 579.
    /// </summary>
    public int imperialPace { get { return (int) (pace * KILOMETER_PER_MILES); } }

    /// <summary>
    /// Arithmetic mean of all GPS points, with longitude in x and latitude in y. An empty actualRun
    /// makes the double division 0/0, which yields NaN.
    /// </summary>
    public Vector2 center
    {
        get
        {
            double centerLon = 0;
            double centerLat = 0;

            foreach (var point in actualRun)
            { 
                centerLon += point.lon;
                centerLat += point.lat;
            }
            return new Vector2((float) (centerLon / actualRun.Count), (float) (centerLat / actualRun.Count));
        }
    }

    /// <summary>
    /// Measures the largest distance between any two points among indices 0, 5, 10 and so on. This
    /// keeps the pairwise loop at about n²/50 checks instead of n²/2.
    /// </summary>
    public float radius
    {
        get
        {                           
            float maxDistance = 0f;

            for (var i = 0; i < actualRun.Count; i+=5)
            {
                var point = actualRun[i];
                for (var j = i + 1; j < actualRun.Count; j+= 5)
                {
                    var otherPoint = actualRun[j];
                    maxDistance = Mathf.Max(maxDistance, LatLonMath.LatLonDistance((float) point.lat, (float) point.lon, (float) otherPoint.lat, (float) otherPoint.lon));
                }
            }

            return maxDistance;
        }
    }

    /// <summary>
    /// The ±10000 starting values stay in place when actualRun is empty, so callers get an inverted
    /// box rather than an error.
    /// </summary>
    public void GetBounds(out float minLat, out float minLon, out float maxLat, out float maxLon)
    {
        minLat = 10000f;
        minLon = 10000f;
        maxLat = -10000f;
        maxLon = -10000f;
        foreach (var point in actualRun)
        {
            minLat = Mathf.Min(minLat, (float) point.lat);
            minLon = Mathf.Min(minLon, (float) point.lon);
            maxLat = Mathf.Max(maxLat, (float) point.lat);
            maxLon = Mathf.Max(maxLon, (float) point.lon);
        }
    }

    /// <summary>
    /// Picks the English ordinal suffix: days 1, 21 and 31 take "st", 2 and 22 "nd", 3 and 23 "rd",
    /// and all other days, including 11 to 13, take "th". The second format string begins with a
    /// space, so day 21 renders as the short weekday, then ", 21st", then a space and the full
    /// month name.
    /// </summary>
    public string startDateText
    {
        get
        {
            DateTime time = ClockManager.LocalSecondsToDateTime(startDate);
            string suffix = "th";
            switch (time.Day)
            {
                case 1:
                case 21:
                case 31:
                    suffix = "st";
                    break;
                case 2:
                case 22:
                    suffix = "nd";
                    break;
                case 3:
                case 23:
                    suffix = "rd";
                    break;
                default:
                    suffix = "th";
                    break;
            }
            return string.Format("{0:ddd, dd}", time) + suffix + string.Format("{0: MMMM}", time);
        }
    }

    public string distanceInKMText
    {
        get
        {
            return distanceInKM.ToString("0.0") + "km";
        }
    }

    public string distanceInMilesText
    {
        get
        {
            return distanceInMiles.ToString("0.0") + "miles";
        }
    }

    public string durationText
    {
        get
        {
            // TimeSpan formatting gives hh:mm:ss, so 3725 s shows as "01:02:05".
            return TimeSpan.FromSeconds(duration).ToString();
        }
    }

    public string paceText
    {
        get
        {
            return TimeToPace(pace);
        }
    }

    public string imperialPaceText
    {
        get
        {
            return TimeToPace(imperialPace);
        }
    }

    /// <summary>
    /// Formats seconds as minutes'seconds, padding one-digit seconds with a zero: 365 becomes
    /// "6'05" and 579 becomes "9'39".
    /// </summary>
    public static string TimeToPace(int time)
    {
        var resultMinute = time / 60;
        var resultSecond = time % 60;
        return resultMinute + "'" + (resultSecond < 10 ? "0" : string.Empty) + resultSecond;
    }

    public int castlesClaimedCount { get { return castlesClaimed != null ? castlesClaimed.Count : 0; } }

    /// <summary>
    /// Builds new lists instead of editing hexes in place, and keeps each path hex's time and
    /// speed. actualRun GPS points are not shifted.
    /// </summary>
    public void Move(int xOffset, int yOffset)
    {
        var newRunHexPath = new List<RunHexModel>();
        foreach (var hex in this.runHexPath)
        {
            newRunHexPath.Add(new RunHexModel(hex.x + xOffset, hex.y + yOffset, hex.time, hex.speed));
        }

        this.runHexPath = newRunHexPath;

        var newHexSurrounded = new List<Point>();
        foreach (var hex in this.hexSurrounded)
        {
            newHexSurrounded.Add(new Point(hex.x + xOffset, hex.y + yOffset));
        }

        this.hexSurrounded = newHexSurrounded;
    }

    /// <summary>
    /// Replaces each null field with an empty value and logs a warning. splits is rebuilt from
    /// actualRun, so actualRun has to be fixed before it.
    /// </summary>
    public void Validate()
    {
        if (coinsCollected == null) {
            Debug.LogWarning("[Run] coinsCollected can't be null"); coinsCollected = 0;
        }

        if (runHexPath == null)
        {
            Debug.LogWarning("[Run] A run hexPath can't be null");
            runHexPath = new List<RunHexModel>();
        }

        if (hexSurrounded == null)
        {
            Debug.LogWarning("[Run] A run hexSurrounded can't be null");
            hexSurrounded = new List<Point>();
        }

        if (runHexPath == null)
        {
            Debug.LogWarning("[Run] A run runHexPath can't be null");
            runHexPath = new List<RunHexModel>();
        }

        if (actualRun == null)
        {
            Debug.LogWarning("[Run] actualRun can't be null");
            actualRun = new List<RunPointModel>();
        }

        if (splits == null)
        {
            Debug.LogWarning("[Run] splits can't be null");
            splits = SplitCalculator.Calculate(actualRun, true);
        }
    }

    /// <summary>
    /// A surrounded hex has no timing of its own, so it takes the run's start date and average
    /// speed.
    /// </summary>
    public RunHexModel GetSurroundedRunHexModel(int x, int y)
    {
        return new RunHexModel(x, y, startDate, averageSpeed);
    }

    public static void ValidateList(IEnumerable<RunSummaryModel> runs)
    {
        foreach (var run in runs) run.Validate();
    }
}
