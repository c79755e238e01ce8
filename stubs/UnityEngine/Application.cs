// Stand-in for Unity's Application, PlayerPrefs, Screen, SystemInfo and Random.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        // set by EngineLoop.SetDataPath
        internal static string s_DataPath = Path.Combine(Path.GetTempPath(), "RunAnEmpire");
        public static string persistentDataPath { get { Directory.CreateDirectory(s_DataPath); return s_DataPath; } }
        public static bool isEditor { get { return true; } }
        // the app's player settings, as the game's own code states them (Consts.versionString, the store package name)
        public static string version { get; set; } = "2.15.1";
        public static string identifier { get; set; } = "com.solronor.runanempire";
        public static int targetFrameRate { get; set; } = -1;
        // the URLs the game asked to open, in order (nothing is opened)
        public static readonly List<string> openedURLs = new List<string>();
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static void Quit() { EngineLoop.quitRequested = true; }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
    }

    // saved as a JSON file (PlayerPrefs.json) in the data folder; loaded by EngineLoop.SetDataPath
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        internal static void Load()
        {
            s_Values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            var loaded = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
            foreach (var kv in loaded)
                s_Values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value;
        }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values)); }
        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return s_Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void DeleteKey(string key) { s_Values.Remove(key); }
    }

    public sealed class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    // Unity's screen (the game has its own global class Screen, so callers say UnityEngine.Screen)
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "editor-device";
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class Random
    {
        static System.Random s_Rng = new System.Random();
        public static void InitState(int seed) { s_Rng = new System.Random(seed); }
        public static float value { get { return (float)s_Rng.NextDouble(); } }
        // float: min inclusive, max inclusive; int: min inclusive, max exclusive
        public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : s_Rng.Next(min, max); }
    }
}
