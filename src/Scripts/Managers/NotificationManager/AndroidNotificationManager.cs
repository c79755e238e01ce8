/*
 * Schedules local Android notifications through SimpleAndroidNotifications. Absolute times are
 * converted to delays against the clock manager, and then both scheduling calls share one path.
 */
using Assets.SimpleAndroidNotifications;
using PRISAREN.API;
using System;
using UnityEngine;

public class AndroidNotificationManager : NotificationManagerDelegate {

  public AndroidNotificationManager() {

  }

  public override void Init() {

  }

  public override void NotifyAtDate(long secs, string title, string message) {
    // Turns an absolute time into a delay by subtracting the current clock seconds.
    _NotifyAfter(secs - clockManager.seconds, title, message);
  }

  public override void NotifyAfter(long secs, string title, string message) {
    _NotifyAfter(secs, title, message);
  }

  public override void ClearNotifications() {
    Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
  }

  private void _NotifyAfter(long secs, string title, string message) {
    // A delay of zero or less, such as a time already past, is dropped silently.
    if (secs <= 0) return;
    var notificationParams = new NotificationParams {
      Id = UnityEngine.Random.Range(0, int.MaxValue),
      Delay = System.TimeSpan.FromSeconds(secs),
      Title = title,
      Message = message,
      Ticker = "Ticker",
      Sound = false,
      Vibrate = false,
      Light = true,
      LargeIcon = "app_icon"
    };

    Assets.SimpleAndroidNotifications.NotificationManager.SendCustom(notificationParams);
  }
}
