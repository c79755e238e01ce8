/// <summary>
/// Kinds of reward: time warp, permanent multiplier or breakthrough.
/// </summary>
public enum RewardType
{
    TIME_WARP,
    PERMANENT_MULTIPLIER,
    BREAKTHROUGH
}
