/// <summary>
/// Global settings live in one static class: switchable flags, build version numbers, and nested
/// groups for map layering, save-file names, hex sprite sizing, run limits, UI timing and the world
/// radius. Flags declared static bool rather than const can be changed at runtime. Const values are
/// compiled into every place that reads them.
/// </summary>
public static class Consts
{
    public static bool DEBUG = false;
    public static bool INTERNAL = false;
    public static bool SPEED_DEBUG = false;

    /// <summary>
    /// Change this string together with the three numeric parts below, since nothing here ties them
    /// together.
    /// </summary>
    public const string versionString = "v2.15.1";
    public const int versionMajor = 2;
    public const int versionMinor = 15;
    public const int versionPatch = 1;

    public const int TUTORIAL_VERSION = 1;

    public static bool USE_API_STUB = false;

    public static bool USE_IAP = false;

    public const long FACEBOOK_APP_ID = 0L;

    public const float MAP_SCALE = 1f;

    public static class Map
    {
        public const float MIN_DETAIL_ZOOM = 12f;

        public const int HEX_TILE_SIZE = 16;

        /// <summary>
        /// The three layers get distinct depths, ordered roads, then water, then places.
        /// </summary>
        public const float ROADS_Z = -0.02f;
        public const float WATER_Z = -0.01f;
        public const float PLACES_Z = 0.01f;

        public static bool USE_ROAD_WATER_MESHES = true;
    }

    public static class FS
    {
        /// <summary>
        /// Each name begins with a slash, ready to be appended to a directory path.
        /// </summary>
        public const string world = "/world.dat";
        public const string players = "/players.dat";
        public const string events = "/events.dat";
        public const string saveDict = "/saveDict.dat";
        public const string runBackup = "/runBackup.dat";
        public const string economy = "/economy.dat";
        public const string economyBackup = "/economy-backup.dat";
        public const string castles = "/castles_v2.dat";
        public const string runCache = "/runCache.dat";
        public const string externalRun = "/externalRun.dat";
        public const string empire = "/empire.dat";
        public const string runs = "/runs.dat";
        public const string playerStash = "/playerStash.dat";
        public const string playerHexStash = "/playerHexStash.dat";
    }

    public static class Hexes
    {
        public const float spriteScale = 4.583e-06F;
        public const float spriteOffsetY = -0.0000084F;

        public const float selectedHexHeight = 0.0000027F;
        public const float selectedHexDipHeight = 0.00000139F;
    }

    public static class Run
    {
        /// <summary>
        /// 5 * 60 evaluates to 300.
        /// </summary>
        public const int SHORT_RUN_DURATION = 5 * 60;
        public const int MIN_HEX_TO_DOUBLE = 7;
        public const float GPS_POLL_PERIOD = 3;
        public const float MIN_ACCURACY_TO_START = 250f;
        /// <summary>
        /// Kept below CHEAT_AVG_RUN_SPEED, leaving a band from 7.0 to 8.5 between the two
        /// thresholds.
        /// </summary>
        public const float POTENTIAL_CHEAT_AVG_RUN_SPEED = 7.0f;
        public const float CHEAT_AVG_RUN_SPEED = 8.5f;
        /// <summary>
        /// 60 * 60 gives 3600, stored as a long.
        /// </summary>
        public const long RAID_IMMUNITY = 60 * 60;
        public const int MIN_HEX_PER_RUN = 1;
    }

    public static class UI
    {
        public const float NOTIFICATION_DURATION = 2.4f;
    }

    public static class World
    {
        /// <summary>
        /// Equals the WGS 84 equatorial radius in metres, 6378137.
        /// </summary>
        public const float WORLD_RADIUS = 6.378137e+06f;
    }
}
