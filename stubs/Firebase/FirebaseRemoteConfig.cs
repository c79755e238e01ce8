// Stand-in for Firebase Remote Config (the old static API): no remote service, so values are the in-app defaults the game set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public static class FirebaseRemoteConfig
    {
        static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();

        public static void SetDefaults(IDictionary<string, object> values)
        {
            defaults.Clear();
            foreach (var pair in values)
            {
                defaults[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Only values given to SetDefaults are ever returned here, whereas in Firebase, values
        /// fetched from the server take precedence over these in-app defaults once they are
        /// activated.
        /// </summary>
        public static ConfigValue GetValue(string key)
        {
            string value;
            defaults.TryGetValue(key, out value);
            return new ConfigValue(value);
        }

        // Nothing is fetched: there is no remote config service behind the stand-in.
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            return Task.CompletedTask;
        }

        // No fetched values to activate.
        public static bool ActivateFetched()
        {
            return false;
        }
    }

    public struct ConfigValue
    {
        readonly string value;

        public ConfigValue(string value)
        {
            this.value = value;
        }

        public string StringValue
        {
            get { return value ?? ""; }
        }

        public double DoubleValue
        {
            get
            {
                double d;
                return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public long LongValue
        {
            get
            {
                long l;
                if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                return (long)DoubleValue;
            }
        }

        public bool BooleanValue
        {
            get
            {
                switch ((value ?? "").Trim().ToLowerInvariant())
                {
                    case "1": case "true": case "t": case "yes": case "y": case "on":
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
