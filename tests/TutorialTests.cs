/*
 * Plays the game through the Play.Run host and asserts on the text it prints. Each script is one
 * newline-separated string of commands such as click, wait, hold, frames, type, screen and quit.
 * The first test hands two launches the same data directory, so the second launch starts from what
 * the first one saved. The last two facts call PlaceBuildingDescriptor.Validate and
 * CoinSinceAwayPopup.GetRatioAndClampTo01 directly, with no host. The "EngineLoop" collection
 * makes xUnit run these tests one at a time with the other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// The first launch's tutorial, moving a building, the era screens and the debug console played through the host, then the
// rules the building placement and the coins-since-away popup rest on.
[Collection("EngineLoop")]
public class TutorialTests
{
    [Fact]
    public void TheTutorialRemembersItsFinishedStepsAfterReopening()
    {
        // A new directory for each run keeps the saved progress of other tests out of this one;
        // both launches below get the same path.
        var data = Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));
        // Only the button name follows this prefix, so each choice in the popup stays a short
        // concatenation.
        var pre = "click UI/PopupContainer/preRunDirectionPopup(Clone)/";
        var first = Play.Run(Play.ToMainScreen +
            "click UI/footer(Clone)/leftButton\nwait 2\n" +
            "click UI/hexInspector(Clone)/cardContainer/districtCard(Clone)/buyButton\nwait 2\n" +
            "click Map/MapRoot/Hexes/hex -1741,12477\nwait 1\n" +
            "click UI/onboarding(Clone)/largeDoneButton\nwait 3\n" +
            string.Concat(Enumerable.Repeat("click UI/advisorTapListener(Clone)\nwait 0.2\n", 6)) + "wait 3\n" +
            // "I already run quite often", Ok, Next, Next, "Let's do it": the advisor points at START
            pre + "choiceButtons0\n" + pre + "choiceButtons0\n" + pre + "choiceButtons0\n" + pre + "nextButton\n" +
            pre + "choiceButtons0\nwait 2\nclick UI/advisor(Clone)/button\nwait 2\nquit\n", dataDir: data);

        Assert.Contains("FTUE_place_first_district_done", first);
        Assert.Contains("FTUE_trial_run", first);

        // The second launch skips Play.ToMainScreen and only sets a location. Without any FTUE_
        // flags or the direction popup, the finished steps were loaded and not played again.
        var reopened = Play.Run("location 48.8566 2.3522\nwait 5\nscreen\nquit\n", dataDir: data);
        Assert.Contains("mainText \"START\"", reopened);
        Assert.DoesNotContain("preRunDirectionPopup", reopened);
        Assert.DoesNotContain("advisorText", reopened);
        Assert.DoesNotContain("FTUE_", reopened);
    }

    [Fact]
    public void HoldingTheSettlementMovesItWhereTheEmpireOwnsAndCancellingPutsItBack()
    {
        // Holding the building's hex for 1.5 s starts the move. The first click goes to a hex the
        // empire does not own and the second to one it does. Cancel should then restore the first
        // position.
        var output = Play.Run(Play.ToMainScreen +
            "hold 1.5 Map/MapRoot/Hexes/hex -1741,12478\nwait 1\n" +
            "click Map/MapRoot/Hexes/hex -1745,12470\nwait 1\nscreen\n" +
            "click Map/MapRoot/Hexes/hex -1741,12477\nwait 1\nscreen\n" +
            "click UI/onboarding(Clone)/cancelButton\nwait 2\nscreen\nquit\n");

        // Each screen dump begins with a "UI" line, so screens[0] holds the log before the first
        // dump, including the move message. screens[1] to screens[3] are the three dumps in order.
        var screens = output.Split("\nUI\n");
        Assert.Contains("Move arbitrary-cohort", screens[0]);
        Assert.Contains("indicationText \"YOU NEED TO OWN THE HEX\"", screens[1]);
        Assert.Contains("largeDoneButtonText \"CONFIRM NEW LOCATION\"", screens[2]);
        // While the move waits for confirmation, the building is already drawn on the new hex.
        Assert.True(HasBuilding(screens[2], "-1741,12477"));
        Assert.DoesNotContain("onboarding(Clone)", screens[3]);
        Assert.True(HasBuilding(screens[3], "-1741,12478"));
        Assert.False(HasBuilding(screens[3], "-1741,12477"));
    }

    static bool HasBuilding(string screen, string hex)
    {
        // The 5 skips "hex " and the newline, so for "-1741,12477" (11 characters) the block
        // starts 16 characters after the match.
        var block = screen.Substring(screen.IndexOf("hex " + hex + "\n", StringComparison.Ordinal) + hex.Length + 5);
        // The block ends at the next indented hex entry, so "building" is only searched inside
        // this hex's part of the dump. This relies on another hex being listed after it.
        return block.Substring(0, block.IndexOf("      hex ", StringComparison.Ordinal)).Contains("building");
    }

    [Fact]
    public void TheEraPopupShowsTheNextEraRefusesAnEarlyPrestigeAndLeadsToTheSciencePopup()
    {
        var era = "UI/PopupContainer/eraPopup(Clone)/";
        var output = Play.Run(Play.ToMainScreen +
            "click UI/header(Clone)/eraButton\nwait 1\nscreen\n" +
            "click " + era + "prestigeButton\n" +
            "click " + era + "unlockContainer/unlockTemplate(Clone)/helpButton\nwait 1\nscreen\n" +
            "click UI/PopupContainer/sciencePopup(Clone)/closeButton\nwait 1\nscreen\nquit\n");

        Assert.Contains("nextEraText \"Bronze Age\"", output);
        Assert.Contains("progressText \"0/5M (0%)\"", output);
        // The host prints this line when a click lands on a disabled button, which is how the
        // early prestige is seen to be refused.
        Assert.Contains("! not interactable: " + era + "prestigeButton", output);
        Assert.Contains("scienceText \"0\"", output);
        // The text from the last PopupContainer up to MainManager is only the popup part of the
        // final dump, so the science popup's name in earlier dumps does not count.
        var last = output.Substring(output.LastIndexOf("PopupContainer", StringComparison.Ordinal));
        Assert.DoesNotContain("sciencePopup", last.Substring(0, last.IndexOf("MainManager", StringComparison.Ordinal)));
    }

    [Fact]
    public void TenTapsOnTheDebugCornerOpenTheConsoleWhichAWrongPasswordKeepsLocked()
    {
        // Nine taps are dumped first and must not open the console. The tenth tap is dumped next,
        // then the state after the wrong password is typed and CONNECT is clicked.
        var output = Play.Run(Play.ToMainScreen +
            string.Concat(Enumerable.Repeat("click UI/DebugCorner\n", 9)) + "frames 2\nscreen\n" +
            "click UI/DebugCorner\nframes 2\nscreen\n" +
            "type GUI/field0 letmein\nclick GUI/CONNECT\nframes 2\nscreen\nquit\n");

        var screens = output.Split("\nUI\n");
        Assert.DoesNotContain("\"DEBUG CONSOLE\"", screens[1]);
        Assert.Contains("\"DEBUG CONSOLE\"", screens[2]);
        Assert.Contains("field0 \"letmein\"", screens[3]);
        Assert.Contains("CONNECT [button]", screens[3]);
        Assert.DoesNotContain("QA TOOLS", output);
    }

    [Fact]
    public void APlacementMustBeAbleToFinishAndACancellableOneToCancel()
    {
        // Per these cases, Validate needs onFinish, and it needs canCancel and onCancel to be set
        // together. isMove does not change the result.
        Action done = () => { };
        Assert.True(new PlaceBuildingDescriptor { onFinish = done }.Validate());
        Assert.True(new PlaceBuildingDescriptor { onFinish = done, canCancel = true, onCancel = done, isMove = true }.Validate());
        Assert.False(new PlaceBuildingDescriptor { onCancel = done }.Validate());
        Assert.False(new PlaceBuildingDescriptor { onFinish = done, canCancel = true }.Validate());
        Assert.False(new PlaceBuildingDescriptor { onFinish = done, onCancel = done }.Validate());
    }

    [Fact]
    public void TheCoinsSinceAwayProgressIsTheShareOfTheNextEraClampedToFull()
    {
        // 250 / 1000 = 0.25, compared to three decimal places.
        Assert.Equal(0.25f, CoinSinceAwayPopup.GetRatioAndClampTo01(250, 1000), 3);
        Assert.Equal(0f, CoinSinceAwayPopup.GetRatioAndClampTo01(0, 5000000), 3);
        // 2000 / 1000 = 2 is clamped down to 1.
        Assert.Equal(1f, CoinSinceAwayPopup.GetRatioAndClampTo01(2000, 1000));
        // A value far past the range of a long still clamps to 1.
        Assert.Equal(1f, CoinSinceAwayPopup.GetRatioAndClampTo01(new BigInteger("1000000000000000000000000"), 7));
    }
}
