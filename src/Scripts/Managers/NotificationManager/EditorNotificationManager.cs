/*
 * Notification delegate used in the editor, where every operation, including Init, returns without
 * doing anything, so nothing is shown.
 */
using PRISAREN.API;
using UnityEngine;
using UnityEngine.Networking;

public class EditorNotificationManager : NotificationManagerDelegate {

  public EditorNotificationManager() {

  }

  public override void Init() {

  }

  public override void NotifyAtDate(long secs, string title, string message) {
    return;
  }

  public override void NotifyAfter(long secs, string title, string message) {
    return;
  }

  public override void ClearNotifications() {
    return;
  }
}
