/// <summary>
/// Tutorial flags set outside the tutorial steps. They share PlayerFlagModel.tutorialFlags with
/// PRISAREN.Tutorial.TutorialStepID (0..7), so they start above those.
/// </summary>
public static class TutorialFlags
{
    public const int SEEN_BARBARIAN_CAMP_1 = 100;
}
