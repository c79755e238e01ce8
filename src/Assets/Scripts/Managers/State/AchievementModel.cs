// A goal of the player, followed through its world event.
public class AchievementModel
{
    /// <summary>
    /// Its eventId is the id used when claiming this achievement's reward.
    /// </summary>
    public WorldEvent worldEvent;
    public string name;
    public bool completed;
}
