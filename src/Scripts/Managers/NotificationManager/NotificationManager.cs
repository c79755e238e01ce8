using System;
using UnityEngine;

public class NotificationManager : BaseManager {
  NotificationManagerDelegate del;

  public NotificationManager() {

  }

  public override void Init(Action onInit) {
#if UNITY_EDITOR
    del = new EditorNotificationManager();
#elif UNITY_ANDROID
    del = new AndroidNotificationManager();
#endif
    del.Init();
    onInit();
  }

  public override void Update() {

  }

  public void NotifyAtDate(long secs, string title, string message) {
    del.NotifyAtDate(secs, title, message);
  }

  public void NotifyAfter(long secs, string title, string message) {
    if (secs > 0) {
      del.NotifyAfter(secs, title, message);
    }
  }
  
  public void ClearNotifications() {
    del.ClearNotifications();
  }

}
