// Stand-in for the game's native background-location plug-in (RAE.Location.BgLocationService, an Android/iOS
// service that keeps recording GPS fixes, also while the app is in the background). Here the fixes are the ones
// the host feeds to the phone's location (Input.location, see EngineLoop.SetLocation): each new fix is kept with
// its time (epoch ms), and getLocations hands them back as the native side does, as a JSON array.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RAE.Location
{
    public class BgLocationService
    {
        class Fix
        {
            public double latitude;
            public double longitude;
            public long time;
            public double accuracy;
        }

        readonly List<Fix> fixes = new List<Fix>();
        LocationInfo last;
        bool running = true;

        public bool isLocationEnabled()
        {
            return Input.location.isEnabledByUser;
        }

        // The fixes recorded since sinceMs (epoch ms), oldest first:
        // [{"latitude":..,"longitude":..,"time":..,"accuracy":..}, ...]
        public string getLocations(long sinceMs)
        {
            Record();
            var json = new StringBuilder("[");
            foreach (var fix in fixes.Where(f => f.time >= sinceMs))
            {
                if (json.Length > 1) json.Append(',');
                json.Append("{\"latitude\":").Append(fix.latitude.ToString("R", CultureInfo.InvariantCulture))
                    .Append(",\"longitude\":").Append(fix.longitude.ToString("R", CultureInfo.InvariantCulture))
                    .Append(",\"time\":").Append(fix.time.ToString(CultureInfo.InvariantCulture))
                    .Append(",\"accuracy\":").Append(fix.accuracy.ToString("R", CultureInfo.InvariantCulture))
                    .Append('}');
            }
            return json.Append(']').ToString();
        }

        public void deleteOld(long ms)
        {
            fixes.RemoveAll(f => f.time < ms);
        }

        public void start()
        {
            running = true;
        }

        public void stop()
        {
            running = false;
        }

        // Keeps the phone's current fix if it is a new one (called each frame and before each query).
        internal void Record()
        {
            if (!running || !Input.location.isEnabledByUser) return;
            var data = Input.location.lastData;
            if (data.timestamp <= 0 || data.Equals(last)) return;
            last = data;
            fixes.Add(new Fix
            {
                latitude = data.latitude,
                longitude = data.longitude,
                time = (long)(data.timestamp * 1000),
                accuracy = data.horizontalAccuracy
            });
        }
    }
}
