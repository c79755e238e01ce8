/*
 * Prepares Firebase at startup: Init installs the Firebase-backed A/B test adapter and starts a
 * remote config fetch that is activated once complete, then checks Firebase dependencies and, back
 * on the main thread, records whether analytics may use Firebase.
 */
using Firebase;
using Firebase.Extensions;
using Firebase.RemoteConfig;
using System;
using System.Threading.Tasks;
using UnityEngine;

public static class FirebaseInitializer
{
    public static void Init(Action finished)
    {
        ConfigureABTests();

        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task => {
            var dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                Analytics.CAN_USE_FIREBASE = true;
                // finished runs on both branches, so startup continues even without Firebase.
                finished();
            }
            else
            {
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + dependencyStatus);
                Analytics.CAN_USE_FIREBASE = false;
                finished();
            }
        });
    }

    private static void ConfigureABTests()
    {
        var adapter = new FirebaseABTestAdapter();
        ABTest.SetAdapter(adapter);

        FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero).ContinueWith(FetchComplete);
    }

    private static void FetchComplete(Task fetchTask)
    {
        FirebaseRemoteConfig.ActivateFetched();
    }
}
