/*
 * These serializable models hold run data: GPS points with position, velocity, timestamp and
 * accuracy; whole run records; externally sourced runs; and a backup of a run in progress. The
 * backup keeps its path, visited hexes, splits and speed and distance stats. Validate fills in
 * null members so callers can use the backup without null checks, and IsOld compares the backup's
 * start second against the ClockManager.
 */
using System;
using System.Collections.Generic;
using MapboxSpy;
using UnityEngine;

[Serializable]
public class ExternalRunModel
{
    public ExternalRunSource source;
    public List<RunPointModel>     runPoints;
    /// <summary>
    /// Each new instance gets a fresh GUID string unless the field is later assigned.
    /// </summary>
    public string id = Guid.NewGuid().ToString();
}

[Serializable]
public class RunBackupModel
{
    public string targetPlayerId;
    public int runSeed;
    public Point            lastHex;    
    public List<RunPointModel> path;    
    public List<RunHexModel>      hexPath;    
    public List<int>            splits;    
    public long                 startGlobalSecond;
    public long                 lastBackgroundPolling;
    public float                averageSpeed;
    public float                maxSpeed;
    public float                distance;
    public bool                 isFirstPoint;

    public RunBackupModel() { }
    
    public bool IsOld(ClockManager clock)
    {
        // 60 × 60 × 7 = 25,200 seconds, or seven hours; the backup counts as old only once
        // strictly more time than that has passed.
        return clock.seconds - startGlobalSecond > 60 * 60 * 7;
    }

    public void Validate()
    {
        // Only null members are replaced, so existing lists and lastHex are kept; a missing
        // lastHex falls back to Point.zero.
        if (lastHex == null)
        {
            lastHex = Point.zero;
        }

        if (path == null)
        {
            path = new List<RunPointModel>();
        }

        if (splits == null)
        {
            splits = new List<int>();
        }

        if (hexPath == null)
        {
            hexPath = new List<RunHexModel>();
        }
    }
}

[Serializable]
public class RunHexModel
{
    public int x;
    public int y;
    public long time;
    public float speed;

    public RunHexModel(int x, int y, long time, float speed)
    {
        this.x       = x;
        this.y       = y;
        this.time    = time;
        this.speed = speed;
    }

    /// <summary>
    /// A new Point is built from x and y on each access.
    /// </summary>
    public Point point
    {
        get
        {
            return new Point(x, y);
        }
    }
}

[Serializable]
public class RunModel
{
    public string              id;
    public bool                debug;
    public bool                isAndroid;
    public string              userId;
    public string              username;
    public List<RunPointModel> points;

    public RunModel() { }
    /// <summary>
    /// The first point's timestamp is cast to long, which drops any fraction; a null or empty
    /// points list makes this throw.
    /// </summary>
    public long startDate { get { return (long) points[0].timestamp; } }
}

[Serializable]
public class RunPointModel
{
    public double lat;
    public double lon;
    public float velocity;
    public double timestamp;
    public double horizontalAccuracy;    
    public RunPointModel() { }
}
