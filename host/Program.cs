// The start: does Unity's part for the game's scripts (load a scene, run frames, pass on the player's input) and no more.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

static class Program
{
    const float FrameTime = 1f / 30f;

    static int Main(string[] args)
    {
        // The game's clock and the location fixes' times both count from the app's start, so take it once for both.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ClockManager).TypeHandle);
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LocationService).TypeHandle);
        Settings.Apply();
        var scene = args.Length > 0 ? args[0] : null;
        if (scene == null) Scene.LoadMain(); else if (!Scene.LoadHarness(scene)) return 1;

        EngineLoop.Frame(FrameTime);
        string line;
        while (!EngineLoop.quitRequested && (line = Console.ReadLine()) != null)
        {
            try { Run(line.Trim()); }
            catch (Exception e) { Console.WriteLine("! " + e); }
        }
        EngineLoop.SendApplicationPause(true);
        EngineLoop.SendApplicationQuit();
        Settings.Stop();
        return 0;
    }

    // One typed command of the host's input.
    static void Run(string line)
    {
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return;
        switch (parts[0])
        {
            case "frames": Advance(parts.Length > 1 ? int.Parse(parts[1]) : 1); break;
            case "wait": Advance((int)Math.Ceiling(float.Parse(parts[1]) / FrameTime)); break;
            case "click" when parts[1].StartsWith("GUI/"): GUI.press = line.Substring(6).Trim().Substring(4); Advance(1); break; // a button the OnGUI pass drew
            case "click": HostInput.Click(Scene.Require(line.Substring(6).Trim())); Advance(1); break;
            case "type" when parts[1].StartsWith("GUI/field"): GUI.type[int.Parse(parts[1].Substring(9))] = parts.Length > 2 ? parts[2] : ""; Advance(1); break;
            case "hold": var held = Scene.Require(parts[2]); HostInput.Press(held, true); Advance((int)Math.Ceiling(float.Parse(parts[1]) / FrameTime)); HostInput.Press(held, false); Advance(1); break;
            case "type": HostInput.Type(Scene.Require(parts[1]), parts.Length > 2 ? parts[2] : ""); Advance(1); break;
            case "location":
                if (parts.Length > 1 && parts[1] == "off") EngineLoop.SetLocationEnabled(false);
                else
                {
                    var p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    EngineLoop.SetLocationEnabled(true);
                    EngineLoop.SetLocation(double.Parse(p[1]), double.Parse(p[2]), p.Length > 3 ? float.Parse(p[3]) : 5f);
                }
                break;
            case "watch": MainManager.instance.UnityMessageReceived("message from watch:" + line.Substring(6).Trim()); Advance(1); break; // as the watch plug-in sends it
            case "screen": Scene.Print(); break;
            case "quit": EngineLoop.quitRequested = true; break;
            default: Console.WriteLine("! commands: frames N | wait SECONDS | click PATH | hold SECONDS PATH | type PATH TEXT | location LAT LON [ACC] | location off | watch MESSAGE | screen | quit"); break;
        }
    }

    static void Advance(int frames)
    {
        for (int i = 0; i < frames && !EngineLoop.quitRequested; i++)
        {
            // Frames take real time while the game waits on the network, as on a phone.
            if (EngineLoop.requestsInFlight > 0) System.Threading.Thread.Sleep((int)(FrameTime * 1000));
            EngineLoop.Frame(FrameTime);
        }
    }
}
