/// <summary>
/// Wraps the achievement a notification is about, set at construction.
/// </summary>
public class AchievementNotificationModel
{
    public AchievementModel achievement;

    public AchievementNotificationModel(AchievementModel achievement)
    {
        this.achievement = achievement;
    }
}
