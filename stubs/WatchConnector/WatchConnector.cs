// Stand-in for the native smartwatch bridge plug-in (WatchConnector): no watch is paired here;
// the messages the game sends to the watch are recorded (newest last) and logged.
using System.Collections.Generic;
using UnityEngine;

public static class WatchConnector
{
    public static bool initialized { get; private set; }

    // (kind, message) pairs sent to the watch
    public static readonly List<KeyValuePair<string, string>> sentMessages = new List<KeyValuePair<string, string>>();

    public static void Initialize()
    {
        initialized = true;
    }

    public static void SendMessage(string message, string kind)
    {
        sentMessages.Add(new KeyValuePair<string, string>(kind, message));
        Debug.Log("[WatchConnector] " + kind + ": " + message);
    }
}
