using UnityEngine;

// Asks the store for the native review prompt (Android: the store page of the app).
public static class RatingUtility
{
    public static void RequestStoreReview()
    {
#if UNITY_IOS
        UnityEngine.iOS.Device.RequestStoreReview();
#else
        Application.OpenURL("market://details?id=" + Application.identifier);
#endif
    }
}
