// Plays the game as a player does: the host program with typed input, on its own data folder and loopback ports.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

static class Play
{
    // The input that takes a new player through the first launch to the main screen, at this location.
    public const string ToMainScreen =
        "location 48.8566 2.3522\nwait 3\n" +
        "click UI/PopupContainer/FTUESlidePopup(Clone)/fullForwardButton\n" +
        "click UI/PopupContainer/FTUESlidePopup(Clone)/forwardButton\n" +
        "click UI/PopupContainer/FTUESlidePopup(Clone)/doneButton\nwait 2\n" +
        "click UI/onboarding(Clone)/locationButton\nwait 2\n" +
        "click UI/advisorTapListener(Clone)\nwait 2\n" +
        "click UI/advisor(Clone)/button\nwait 3\n" +
        "click UI/onboarding(Clone)/largeDoneButton\nwait 3\n";

    // Runs the host on the input (it quits at the end of it) and returns what it printed.
    public static string Run(string input, string scene = null, string dataDir = null)
    {
        // Each run gets a new data folder, so runs share no saved game. Passing the same folder
        // lets a later run load an earlier run's save.
        dataDir ??= Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "RunAnEmpire.dll") + (scene == null ? "" : " " + scene))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        start.Environment["RAE_DATA_DIR"] = dataDir;
        // Separate free loopback ports for the server and tile URLs.
        start.Environment["RAE_SERVER_URL"] = "http://127.0.0.1:" + FreePort() + "/";
        start.Environment["RAE_TILE_URL"] = "http://127.0.0.1:" + FreePort() + "/data/v3/";
        using var process = Process.Start(start);
        // Both streams are drained asynchronously before input is written. Otherwise a full output
        // pipe could block the host while this waits on it.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(input);
        // Closing stdin ends the input, and the host quits at the end of it.
        process.StandardInput.Close();
        // After two minutes the whole process tree is killed, and the output so far goes into the
        // exception.
        if (!process.WaitForExit(120000)) { process.Kill(true); throw new TimeoutException(output.Result); }
        // Stdout then stderr, so assertions search both.
        return output.Result + error.Result;
    }

    /// <summary>
    /// Port 0 makes the OS pick a free port, which is released before returning. It is free at that
    /// moment, not reserved.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
