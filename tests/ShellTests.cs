using System;
using System.IO;
using Xunit;

// The UI shell as a player meets it (issue 7): GPS-off popup, header, footer START checks, build menu,
// settings pages, the hex inspector's cards, save on quit; then the rules under them.
public class ShellTests
{
    // From the main screen: open the build menu, buy the hunting grounds, place the camp next to the
    // settlement, then hire a hunter on the hex inspector's main card.
    const string BuildAndHire =
        "click UI/footer(Clone)/leftButton\nwait 2\nscreen\n" +
        "click UI/hexInspector(Clone)/cardContainer/districtCard(Clone)/buyButton\nwait 2\n" +
        "click Map/MapRoot/Hexes/hex -1741,12477\nwait 1\n" +
        "click UI/onboarding(Clone)/largeDoneButton\nwait 3\n" +
        "click UI/hexInspector(Clone)/cardContainer/mainBuildingCard(Clone)/hireButton\nwait 1\n";

    static string NewDataDir() => Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void GpsSwitchedOffDuringTheGameOpensTheGpsDisabledPopup()
    {
        var output = Play.Run("location 48.8566 2.3522\nwait 3\nlocation off\nwait 5\nscreen\nquit\n");
        Assert.Contains("crashPopup(Clone)", output);
        Assert.Contains("titleText \"GPS DISABLED\"", output);
    }

    [Fact]
    public void WorkerHiredOnTheDistrictCardSpendsCoinsAndSurvivesQuitAndReopen()
    {
        var data = NewDataDir();
        var first = Play.Run(Play.ToMainScreen + BuildAndHire + "screen\n" +
            "click UI/hexInspector(Clone)/closeButton\nwait 1\nclick Map/MapRoot/Hexes/hex -1741,12478\nwait 1\nscreen\n" +
            "click UI/hexInspector(Clone)/districtScrollView/container/template(Clone)/districtButton\nwait 1\nscreen\nquit\n", dataDir: data);
        Assert.Contains("nameText \"BUILD MENU\"", first);
        Assert.Contains("nameText \"HUNTING GROUNDS\"", first);
        Assert.Contains("nameText \"Hunting Grounds\"", first); // the inspector shows the camp's district
        Assert.Contains("hireText \"HIRE HUNTER\"", first);
        Assert.Contains("quantityText \"2\"", first);
        Assert.Contains("countText \"30\"", first); // 50 - 10 (district) - 10 (hunter)
        Assert.Contains("coinPerLoopText \"722/HEX\"", first);
        Assert.Contains("nameText \"HUNTER'S CAMP\"", first.Substring(first.LastIndexOf("BUILD MENU"))); // district scroll
        Assert.Contains("[StateManager] Save to cache", first);

        var again = Play.Run("location 48.8566 2.3522\nwait 3\nclick Map/MapRoot/Hexes/hex -1741,12477\nwait 1\nscreen\nquit\n", dataDir: data);
        Assert.Contains("countText \"30\"", again);
        Assert.Contains("quantityText \"2\"", again);
    }

    [Fact]
    public void StartRefusesARunWhenTheGpsIsInaccurate()
    {
        var output = Play.Run(Play.ToMainScreen + BuildAndHire +
            "location 48.8566 2.3522 400\nwait 1\nclick UI/footer(Clone)/mainButton\nwait 2\nscreen\nquit\n");
        Assert.Contains("mainText \"START\"", output);
        Assert.Contains("titleText \"GPS ISSUE\"", output);
        Assert.Contains("Run_Declined", output);
    }

    [Fact]
    public void SettingsSwitchUnitsRenameTheSignedUpPlayerAndLogOut()
    {
        var popup = "UI/PopupContainer/signupLogin(Clone)/";
        var output = Play.Run(Play.ToMainScreen +
            "click UI/header(Clone)/settingsButton\nwait 1\n" +
            "click UI/footer(Clone)/unitsButton\nwait 1\nclick UI/footer(Clone)/imperialToggle\nwait 1\nscreen\n" +
            "click UI/footer(Clone)/backButton\nwait 1\nclick UI/footer(Clone)/signupButton\nwait 1\n" +
            "type " + popup + "usernameField runner_one\ntype " + popup + "emailField runner@example.org\n" +
            "click " + popup + "nextButton\nwait 1\n" +
            "type " + popup + "passwordField secret123\ntype " + popup + "confirmPasswordField secret123\n" +
            "click " + popup + "signupButton\nwait 3\n" +
            "click UI/footer(Clone)/usernameButton\nwait 1\ntype UI/footer(Clone)/usernameField speedy\n" +
            "click UI/footer(Clone)/backButton\nwait 2\nscreen\n" +
            "click UI/footer(Clone)/logoutButton\nwait 1\nclick UI/PopupContainer/genericPopup(Clone)/rightButton\nwait 3\nquit\n");
        Assert.Contains("settingsTitleText \"UNITS OF MEASUREMENT\"", output);
        Assert.Contains("imperialToggle [on]", output);
        Assert.Contains("metricToggle [off]", output);
        Assert.Contains("emailText \"runner@example.org\"", output);
        Assert.Contains("usernameText \"speedy\"", output);
        Assert.Contains("[StateManager] Player created!", output); // logged out: a fresh player starts over
    }

    [Fact]
    public void RowLatitudesBeyondThePrecalculatedTableAreWalkedNotLookedUp()
    {
        HexGridMath.Initialize();
        Assert.Equal(0f, HexGridMath.LatForY(0));
        float north = HexGridMath.LatForY(32000); // beyond 80°N, where the table stops
        Assert.InRange(north, 80f, 90f);
        Assert.Equal(-HexGridMath.LatForY(100), HexGridMath.LatForY(-100)); // south mirrors north
        Assert.True(HexGridMath.LatForY(-32000) < -80f);
    }
}
