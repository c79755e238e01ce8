/// <summary>
/// Notification contract for each platform: setup, scheduling at a time or after a delay, and
/// clearing.
/// </summary>
public abstract class NotificationManagerDelegate : RAEObject {

  public abstract void Init();
  public abstract void NotifyAtDate(long secs, string title, string message);
  public abstract void NotifyAfter(long secs, string title, string message);
  public abstract void ClearNotifications();

}
