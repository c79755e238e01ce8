// Stand-in for Unity's player loop and Time. EngineLoop is NOT a Unity API: it is the entry point the host
// program (host/) drives in Unity's place:
//   EngineLoop.SetDataPath(folder)      Application.persistentDataPath/temporaryCachePath/dataPath, PlayerPrefs file there
//   EngineLoop.Frame(deltaTime)         one frame: Time advances; finished web requests complete; pending Start;
//                                       Update; due Invokes; due coroutines; LateUpdate; end-of-frame waits; due Destroys
//   EngineLoop.SendApplicationPause(b)  OnApplicationPause(b) to every live behaviour
//   EngineLoop.SendApplicationQuit()    OnApplicationQuit() to every live behaviour (and saves PlayerPrefs)
//   EngineLoop.quitRequested            set by Application.Quit() (the host may set it too)
//   EngineLoop.rootObjects              the scene's root GameObjects, active or not
//   EngineLoop.SetLocation(lat, lon, horizontalAccuracy) / SetLocationEnabled(bool) / SetHeading(deg)   feed Input.location/compass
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
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> s_MainThread = new ConcurrentQueue<Action>();

        class InvokeEntry { public MonoBehaviour owner; public string method; public float at; public float repeat; }

        public static bool quitRequested { get; set; }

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
        public static void SetHeading(float degrees) { Input.compass.trueHeading = degrees; }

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
            RunInvokes();
            RunCoroutines(false);
            foreach (var b in Live())
                if (b.m_Started && b.isActiveAndEnabled) b.CallMessage("LateUpdate");
            RunCoroutines(true);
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
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.Ready(endOfFrame)) c.Step();
            s_Coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_Invokes.Any(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (var i in s_Invokes.OrderBy(i => i.at).ToArray())
            {
                if (!s_Invokes.Contains(i) || i.at > Time.time) continue;
                if (i.owner.m_Destroyed) { s_Invokes.Remove(i); continue; }
                if (i.repeat > 0) i.at += i.repeat; else s_Invokes.Remove(i);
                i.owner.CallMessage(i.method);
            }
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

    // advanced only by EngineLoop.Frame: game time (scaled), unscaled time and "real" time all follow the frames
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}
