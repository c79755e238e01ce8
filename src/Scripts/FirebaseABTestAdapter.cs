/*
 * Backs the A/B test interface with Firebase Remote Config: each getter reads a key's value and
 * converts it, narrowing doubles to float and longs to int, and SetDefaults registers every test's
 * default under its key.
 */
using System.Collections.Generic;
using Firebase.RemoteConfig;

public class FirebaseABTestAdapter : IABTestAdapter
{
    public string GetString(string key)
    {
        return FirebaseRemoteConfig.GetValue(key).StringValue;
    }

    public float GetFloat(string key)
    {
        return (float)FirebaseRemoteConfig.GetValue(key).DoubleValue;
    }

    public bool GetBool(string key)
    {
        return FirebaseRemoteConfig.GetValue(key).BooleanValue;
    }

    public int GetInt(string key)
    {
        return (int)FirebaseRemoteConfig.GetValue(key).LongValue;
    }

    public void SetDefaults(List<ABTest> tests)
    {
        Dictionary<string, object> defaults = new Dictionary<string, object>();
        foreach(ABTest test in tests)
        {
            // Dictionary.Add throws on a duplicate key, so tests must have distinct keys.
            defaults.Add(test.key, test.defaultValue);
        }
        FirebaseRemoteConfig.SetDefaults(defaults);
    }
}
