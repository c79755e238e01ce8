/// <summary>Schedules the phone notifications that follow from the current player's state.</summary>
public class Notifier : RAEObject {
  private NotificationManager notifications;

  public Notifier(NotificationManager notificationManager) {
    this.notifications = notificationManager;
  }

  // A heart comes back every hourPerHeart hours until the player has maxHeart: tell them when the next one is in.
  public void PrepareNotifications() {
    PlayerModel player = currentPlayer;
    if (player.heart < GameDesign.design.maxHeart && player.lastHeartDate != -1) {
      notifications.NotifyAfter(player.RemainingHeartCooldown(), "Run An Empire", "A heart is back. Your empire is ready for another run!");
    }
  }
}
