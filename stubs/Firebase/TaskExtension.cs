// Stand-in for Firebase.Extensions' ContinueWithOnMainThread: the continuation runs on Unity's main thread, in the frame loop
// (from the Update of a hidden "Firebase Services" object), once the task is done.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            var done = new TaskCompletionSource<bool>();
            var handler = Platform.FirebaseHandler.Get();
            task.ContinueWith(t => handler.RunOnMainThread(() =>
            {
                try
                {
                    continuation(t);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                    throw;
                }
            }));
            return done.Task;
        }
    }
}

namespace Firebase.Platform
{
    public sealed class FirebaseHandler : MonoBehaviour
    {
        static FirebaseHandler instance;
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        internal static FirebaseHandler Get()
        {
            if (instance == null)
            {
                var go = new GameObject("Firebase Services");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<FirebaseHandler>();
            }
            return instance;
        }

        internal void RunOnMainThread(Action action)
        {
            queue.Enqueue(action);
        }

        void Update()
        {
            Action action;
            while (queue.TryDequeue(out action)) action();
        }
    }
}
