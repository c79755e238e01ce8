/*
 * Register stores properties merged into every Track call, where per-call properties win on a
 * shared key, and the merged set is printed after the event name. TrackFTUE prefixes the name with
 * FTUE_, and TrackStart stamps a start time that the matching TrackEnd turns into a duration
 * property.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Game analytics. No analytics service is reachable from here: events are logged, nothing is sent.
/// </summary>
public static class Analytics
{
    public static bool CAN_USE_FIREBASE = false;

    // properties sent with every event
    private static Dictionary<string, object> registeredProperties = new Dictionary<string, object>();
    // start times of the timed events
    private static Dictionary<string, float> timedEvents = new Dictionary<string, float>();

    public static void Track(string eventName, Dictionary<string, object> properties = null)
    {
        // Copying keeps each call's extra properties out of the registered set.
        var all = new Dictionary<string, object>(registeredProperties);
        if (properties != null)
        {
            foreach (var p in properties)
            {
                all[p.Key] = p.Value;
            }
        }
        Debug.Log("[Analytics] " + eventName + (all.Count > 0 ? " " + string.Join(", ", all.Select(p => p.Key + "=" + p.Value)) : ""));
    }

    public static void TrackFTUE(string step, Dictionary<string, object> properties = null)
    {
        Track("FTUE_" + step, properties);
    }

    public static void TrackStart(string eventName)
    {
        timedEvents[eventName] = Time.realtimeSinceStartup;
    }

    public static void TrackEnd(string eventName, Dictionary<string, object> properties = null)
    {
        var all = properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties);
        // A TrackEnd without a TrackStart, or a second TrackEnd, logs the event with no duration;
        // a found start also overwrites any caller-given duration key.
        if (timedEvents.TryGetValue(eventName, out float start))
        {
            timedEvents.Remove(eventName);
            // realtimeSinceStartup is unscaled, so the duration counts real seconds even while
            // time scale is zero.
            all["duration"] = Time.realtimeSinceStartup - start;
        }
        Track(eventName, all);
    }

    public static void Register(string key, object value)
    {
        registeredProperties[key] = value;
    }
}
