// The host's settings, from environment variables with loopback defaults; the stand-in servers start when a setting points at this machine.
using System;
using System.IO;
using UnityEngine;

static class Settings
{
    /// <summary>
    /// Each setting is read from its environment variable on every access. When a variable is
    /// unset, the setting falls back to a data folder in the working directory or to a loopback
    /// URL.
    /// </summary>
    public static string DataDir => Environment.GetEnvironmentVariable("RAE_DATA_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
    public static string ServerUrl => Environment.GetEnvironmentVariable("RAE_SERVER_URL") ?? "http://127.0.0.1:5080/";
    public static string TileUrl => Environment.GetEnvironmentVariable("RAE_TILE_URL") ?? "http://127.0.0.1:5081/data/v3/";

    /// <summary>
    /// Program.Main calls this before loading a scene. It creates the data folder, points the API
    /// and tile code at their URLs, and starts a server for each URL whose host is this machine.
    /// </summary>
    public static void Apply()
    {
        Directory.CreateDirectory(DataDir);
        EngineLoop.SetDataPath(DataDir);
        PRISAREN.API.Resource.BASE_URL = ServerUrl;
        if (IsLoopback(ServerUrl))
        {
            gameServer = new GameServer.StandInGameServer();
            gameServer.Start(Root(ServerUrl));
        }
        PRISAREN.OSMMesh.OSMServer.tileUrl = TileUrl;
        if (IsLoopback(TileUrl))
        {
            tileServer = new TileServer.StandInTileServer();
            tileServer.Start(Root(TileUrl));
        }
    }

    /// <summary>
    /// A server field is null when its URL was not a loopback one, hence the null-conditional
    /// calls.
    /// </summary>
    public static void Stop()
    {
        gameServer?.Stop();
        tileServer?.Stop();
    }

    static string Root(string url) => new Uri(url).GetLeftPart(UriPartial.Authority) + "/";

    static GameServer.StandInGameServer gameServer;
    static TileServer.StandInTileServer tileServer;

    /// <summary>
    /// Accepts localhost, any 127.x address and [::1]. Uri.Host keeps the brackets on IPv6
    /// addresses.
    /// </summary>
    static bool IsLoopback(string url)
    {
        var host = new Uri(url).Host;
        return host == "localhost" || host.StartsWith("127.") || host == "[::1]";
    }
}
