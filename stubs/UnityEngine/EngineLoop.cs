// Stand-in for Unity's player loop and Time. EngineLoop is NOT a Unity API: it is the entry point the host
// program (host/) drives in Unity's place:
//   EngineLoop.SetDataPath(folder)      Application.persistentDataPath; the PlayerPrefs file is read from there
//   EngineLoop.Frame(deltaTime)         one frame: Time advances; finished web requests complete; pending Start;
//                                       Update; due coroutines; LateUpdate; OnGUI; due Destroys
//   EngineLoop.SendApplicationPause(b)  OnApplicationPause(b) to every live behaviour
//   EngineLoop.SendApplicationQuit()    OnApplicationQuit() to every live behaviour (and saves PlayerPrefs)
//   EngineLoop.quitRequested            set by Application.Quit() (the host may set it too)
//   EngineLoop.rootObjects              the scene's root GameObjects, active or not
//   EngineLoop.SetLocation(lat, lon, horizontalAccuracy) / SetLocationEnabled(bool)   feed Input.location
//   EngineLoop.SetMouse(screenPosition, down)   the mouse button 0 Input reports
// Prefabs: keep them under an inactive object; they get no messages until Instantiate puts an active copy in the scene.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> s_MainThread = new ConcurrentQueue<Action>();

        public static bool quitRequested { get; set; }

        // Web requests sent and not answered yet: while there are some, the host lets frames take real time.
        public static int requestsInFlight { get; internal set; }

        // the scene's root objects (active or not), in creation order
        public static GameObject[] rootObjects { get { return GameObject.SceneObjects().Where(g => g.transform.parent == null).ToArray(); } }

        public static void SetDataPath(string folder)
        {
            System.IO.Directory.CreateDirectory(folder);
            Application.s_DataPath = folder;
            PlayerPrefs.Load();
        }

        public static void SetLocation(double lat, double lon, float horizontalAccuracy) { Input.location.Set(lat, lon, horizontalAccuracy); }
        public static void SetLocationEnabled(bool enabled) { Input.location.SetEnabled(enabled); }
        public static void SetMouse(Vector2 screenPosition, bool down) { Input.SetMouse(screenPosition, down); }

        public static void SendApplicationPause(bool paused) { foreach (var b in Live()) b.CallMessage("OnApplicationPause", paused); }
        public static void SendApplicationQuit()
        {
            foreach (var b in Live()) b.CallMessage("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            while (s_MainThread.TryDequeue(out var a))
            {
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            foreach (var b in Live())
                if (!b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; b.CallMessage("Start"); }
            foreach (var b in Live())
                if (b.m_Started && b.isActiveAndEnabled) b.CallMessage("Update");
            RunCoroutines();
            foreach (var b in Live())
                if (b.m_Started && b.isActiveAndEnabled) b.CallMessage("LateUpdate");
            GUI.BeginPass();
            foreach (var b in Live())
                if (b.m_Started && b.isActiveAndEnabled) b.CallMessage("OnGUI");
            GUI.EndPass();
            RunDestroys();
        }

        // ---- internals used by the stand-in ----
        internal static void Post(Action a) { s_MainThread.Enqueue(a); }
        internal static void Register(MonoBehaviour b) { s_Behaviours.Add(b); }
        static List<MonoBehaviour> Live()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            return s_Behaviours.ToList();
        }

        internal static void AddCoroutine(Coroutine c) { s_Coroutines.Add(c); }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (ReferenceEquals(c.owner, owner) && !c.done && match(c)) c.Stop();
        }
        static void RunCoroutines()
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.Ready()) c.Step();
            s_Coroutines.RemoveAll(c => c.done);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add((obj, Time.time + Math.Max(0f, t)));
        }
        static void RunDestroys()
        {
            foreach (var d in s_Destroys.ToArray())
            {
                if (d.at > Time.time) continue;
                s_Destroys.Remove(d);
                d.obj.DestroyNow();
            }
        }
    }

    // advanced only by EngineLoop.Frame
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
            realtimeSinceStartup += dt;
        }
    }
}
