// Stand-in for Unity's Input: keys and mouse (nothing is pressed), the compass (heading north) and the location
// service (fed by EngineLoop.SetLocation/SetLocationEnabled).
using System;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, A = 97, B = 98, LeftShift = 304 }

    public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Running = 2, Failed = 3 }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }
        public float longitude { get; internal set; }
        public float horizontalAccuracy { get; internal set; }
        public double timestamp { get; internal set; }
    }

    // Stopped until Start; then Failed while the user has location off, Initializing until the first fix, Running
    public class LocationService
    {
        bool m_Enabled = true, m_Started, m_HasFix;
        LocationInfo m_Last;
        // the phone's clock: its time at start, then running with the app's real time
        static readonly long s_Start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)(Time.realtimeSinceStartup * 1000);
        public bool isEnabledByUser { get { return m_Enabled; } }
        public LocationServiceStatus status { get { return !m_Started ? LocationServiceStatus.Stopped : !m_Enabled ? LocationServiceStatus.Failed : m_HasFix ? LocationServiceStatus.Running : LocationServiceStatus.Initializing; } }
        public LocationInfo lastData { get { return m_Last; } }
        public void Start() { m_Started = true; }
        public void Stop() { m_Started = false; }
        internal void Set(double lat, double lon, float accuracy)
        {
            m_HasFix = true;
            m_Last = new LocationInfo { latitude = (float)lat, longitude = (float)lon, horizontalAccuracy = accuracy, timestamp = (s_Start + (long)(Time.realtimeSinceStartup * 1000)) / 1000.0 };
        }
        internal void SetEnabled(bool enabled) { m_Enabled = enabled; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float trueHeading { get { return 0f; } }
    }

    public static class Input
    {
        public static readonly LocationService location = new LocationService();
        public static readonly Compass compass = new Compass();

        // no keyboard: nothing is ever pressed (the host clicks UI elements directly); the mouse is up unless the host
        // presses it on the map (EngineLoop.SetMouse), Down/Up during the frame after it changed
        static Vector3 s_MousePosition;
        static bool s_Mouse;
        static int s_MouseFrame = -1;
        internal static void SetMouse(Vector2 position, bool down) { s_MousePosition = position; s_Mouse = down; s_MouseFrame = Time.frameCount + 1; }
        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return button == 0 && s_Mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Mouse && s_MouseFrame == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !s_Mouse && s_MouseFrame == Time.frameCount; }
    }
}
