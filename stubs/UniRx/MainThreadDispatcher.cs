// Stand-in for UniRx's MainThreadDispatcher / Scheduler.MainThread: time-based operators (Interval, Delay, Buffer) run on
// game time, in the frame loop, like UniRx's coroutine-based scheduler. A hidden GameObject steps a virtual-time scheduler
// to Time.time in its Update.
using System;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher instance;
        static HistoricalScheduler scheduler;

        internal static IScheduler Scheduler
        {
            get
            {
                if (instance == null)
                {
                    if (scheduler == null) scheduler = new HistoricalScheduler(GameTime());
                    var go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<MainThreadDispatcher>();
                }
                return scheduler;
            }
        }

        static DateTimeOffset GameTime()
        {
            return DateTimeOffset.MinValue + TimeSpan.FromSeconds(Time.time);
        }

        void Update()
        {
            var now = GameTime();
            if (now > scheduler.Now) scheduler.AdvanceTo(now);
        }
    }
}
