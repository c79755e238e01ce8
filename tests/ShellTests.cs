/*
 * Drives the game through Play.Run with scripted command text, such as clicks on object paths,
 * waits, GPS locations, typing, holds and screen dumps, and then searches the printed output for
 * UI texts and log lines. Three tests at the end call Economy, DistrictCardView and HexGridMath
 * directly instead. The constants and helper builders are meant to be appended after
 * Play.ToMainScreen, so each script starts from the main screen. A test that passes the same
 * dataDir to two runs relies on the first run's save, written on quit, being read by the second.
 * Asserting on a substring cut at IndexOf or LastIndexOf limits a check to output printed after
 * that point.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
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

    // From there: START, a run north over five hexes, hold to finish, then through the post-run screens.
    const string RunNorth =
        "click UI/footer(Clone)/mainButton\nwait 5\n" +
        "location 48.8581 2.3522\nwait 6\nlocation 48.8596 2.3522\nwait 6\nlocation 48.8611 2.3522\nwait 6\n" +
        "location 48.8626 2.3522\nwait 6\nlocation 48.8641 2.3522\nwait 6\nlocation 48.8656 2.3522\nwait 6\n" +
        "location 48.8671 2.3522\nwait 6\nlocation 48.8686 2.3522\nwait 6\n" +
        "hold 2 UI/footer(Clone)/mainButton\nwait 8\n" +
        "click UI/postRunHighlight(Clone)/globalButton\nclick UI/postRunHighlight(Clone)/button\nwait 1\n" +
        "click UI/postRunHighlight(Clone)/button\nwait 3\nclick UI/postRunYield(Clone)/okButton\nwait 3\n" +
        "click UI/postRunReplayUI(Clone)/skipButton\nwait 3\nclick UI/postRunShare(Clone)/closeButton\nwait 5\n";

    // In the open sign-up popup: name and email, next, the password twice, sign up.
    internal static string SignUp(string username, string email, string password)
    {
        var popup = "UI/PopupContainer/signupLogin(Clone)/";
        // Each value is the last word of a type command. The password is typed into both password
        // fields so that they match before signupButton is pressed.
        return "type " + popup + "usernameField " + username + "\ntype " + popup + "emailField " + email + "\n" +
            "click " + popup + "nextButton\nwait 1\n" +
            "type " + popup + "passwordField " + password + "\ntype " + popup + "confirmPasswordField " + password + "\n" +
            "click " + popup + "signupButton\n";
    }

    // From the settings page: log out, go through the first launch again, then log in from the login popup.
    internal static string LogOutAndLogInAgain(string email, string password)
    {
        var login = "UI/PopupContainer/loginPopup(Clone)/";
        // The first two clicks confirm the logout through the generic popup's right button. Then
        // Play.ToMainScreen is replayed from its first "click" onward, so anything before that
        // click (such as its opening location line) is left out, because the host is still
        // running. IndexOf returning -1 would make Substring throw, so ToMainScreen must contain
        // "click".
        return "click UI/footer(Clone)/logoutButton\nwait 1\nclick UI/PopupContainer/genericPopup(Clone)/rightButton\nwait 3\n" +
            Play.ToMainScreen.Substring(Play.ToMainScreen.IndexOf("click")) + "click UI/header(Clone)/settingsButton\nwait 1\n" +
            "click UI/footer(Clone)/loginButton\nwait 1\ntype " + login + "emailField " + email + "\n" +
            "type " + login + "passwordField " + password + "\nclick " + login + "loginButton\nwait 4\n";
    }

    /// <summary>
    /// The GUID in its 32-digit "N" form makes every call return a different path, so tests using
    /// it as dataDir never see each other's saves.
    /// </summary>
    static string NewDataDir() => Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void GpsSwitchedOffDuringTheGameOpensTheGpsDisabledPopup()
    {
        // There is no ToMainScreen step here. A position is set, then the GPS is switched off
        // mid-game, and the popup drawn is expected to be crashPopup titled GPS DISABLED.
        var output = Play.Run("location 48.8566 2.3522\nwait 3\nlocation off\nwait 5\nscreen\nquit\n");
        Assert.Contains("crashPopup(Clone)", output);
        Assert.Contains("titleText \"GPS DISABLED\"", output);
    }

    [Fact]
    public void WorkerHiredOnTheDistrictCardSpendsCoinsAndSurvivesQuitAndReopen()
    {
        // Both runs below get this folder: the second one only sees the hire and the spent coins
        // if the first one's save on quit reached it.
        var data = NewDataDir();
        // After building and hiring, the inspector is closed and hex -1741,12478 is opened. Its
        // district scroll entry is clicked, so the output also holds the district list drawn after
        // the build menu.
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
        // This log line shows that quitting wrote the save that the reopen below depends on.
        Assert.Contains("[StateManager] Save to cache", first);

        // The reopen skips the first-launch taps: one location is enough for a player with a save.
        // Clicking the camp hex brings back the counts to compare.
        var again = Play.Run("location 48.8566 2.3522\nwait 3\nclick Map/MapRoot/Hexes/hex -1741,12477\nwait 1\nscreen\nquit\n", dataDir: data);
        // Both values equal the first run's end state (30 coins, quantity 2), so the hire and the
        // spend were restored from the save.
        Assert.Contains("countText \"30\"", again);
        Assert.Contains("quantityText \"2\"", again);
    }

    [Fact]
    public void StartRefusesARunWhenTheGpsIsInaccurate()
    {
        // This location line has a third value, 400, which no other script passes. With it,
        // pressing START is refused instead of starting a run.
        var output = Play.Run(Play.ToMainScreen + BuildAndHire +
            "location 48.8566 2.3522 400\nwait 1\nclick UI/footer(Clone)/mainButton\nwait 2\nscreen\nquit\n");
        Assert.Contains("mainText \"START\"", output);
        Assert.Contains("titleText \"GPS ISSUE\"", output);
        Assert.Contains("Run_Declined", output);
    }

    [Fact]
    public void AfterARunStartIsOnCooldownAndAManagerIsBoughtOnItsCard()
    {
        // Pressing START again right after RunNorth shows the cooldown popup, and its left button
        // dismisses it. The manager card is then bought and placed on hex -1741,12479, confirmed
        // with the onboarding popup's doneButton rather than largeDoneButton.
        var output = Play.Run(Play.ToMainScreen + BuildAndHire + RunNorth +
            "click UI/footer(Clone)/mainButton\nwait 2\nscreen\nclick UI/PopupContainer/genericPopup(Clone)/leftButton\nwait 2\n" +
            "click Map/MapRoot/Hexes/hex -1741,12477\nwait 2\n" +
            "click UI/hexInspector(Clone)/cardContainer/automatorBuildingCard(Clone)/buyButton\nwait 3\n" +
            "click Map/MapRoot/Hexes/hex -1741,12479\nwait 1\nclick UI/onboarding(Clone)/doneButton\nwait 3\nscreen\nquit\n");
        Assert.Contains("titleText \"RUN COOLDOWN\"", output);
        Assert.Contains("countText \"3,640\"", output); // 30 + 5 hexes x 722
        Assert.Contains("countText \"3,390\"", output); // the trap makers cost 250
        // Cutting at the last "TRAP MAKERS" restricts the loopGO check to the card drawn after the
        // manager was placed.
        Assert.Contains("loopGO", output.Substring(output.LastIndexOf("TRAP MAKERS")));
    }

    [Fact]
    public void SettingsSwitchUnitsRenameTheSignedUpPlayerLogOutAndLogInAgain()
    {
        // Order matters: the units page is changed and dumped first, then sign-up, then a rename
        // through usernameField. The rename is dumped before LogOutAndLogInAgain, so both the
        // renamed and the restored account appear in the output.
        var output = Play.Run(Play.ToMainScreen +
            "click UI/header(Clone)/settingsButton\nwait 1\n" +
            "click UI/footer(Clone)/unitsButton\nwait 1\nclick UI/footer(Clone)/imperialToggle\nwait 1\nscreen\n" +
            "click UI/footer(Clone)/backButton\nwait 1\nclick UI/footer(Clone)/signupButton\nwait 1\n" +
            SignUp("runner_one", "runner@example.org", "secret123") + "wait 3\n" +
            "click UI/footer(Clone)/usernameButton\nwait 1\ntype UI/footer(Clone)/usernameField speedy\n" +
            "click UI/footer(Clone)/backButton\nwait 2\nscreen\n" +
            LogOutAndLogInAgain("runner@example.org", "secret123") + "screen\nquit\n");
        Assert.Contains("settingsTitleText \"UNITS OF MEASUREMENT\"", output);
        Assert.Contains("imperialToggle [on]", output);
        Assert.Contains("metricToggle [off]", output);
        Assert.Contains("emailText \"runner@example.org\"", output);
        Assert.Contains("usernameText \"speedy\"", output);
        Assert.Contains("[StateManager] Player created!", output); // logged out: a fresh player starts over
        // Everything from the fresh player's creation on: an earlier "speedy" from before the
        // logout cannot satisfy the check below.
        var loggedIn = output.Substring(output.IndexOf("[StateManager] Player created!"));
        Assert.Contains("usernameText \"speedy\"", loggedIn); // logged in again from the login popup: the account comes back
    }

    [Fact]
    public void AnUpgradeBoughtSpendsItsPriceAndTriplesTheDistrictsProduction()
    {
        // A bare Economy with the shipped design and no world. One structure is bought first so
        // there is a production for the multiplier to act on.
        var economy = new Economy(0, StateTests.Design().economy, null);
        economy.BuyStructure(0);
        // First throws if the design offers no rank-0, coin-priced profit multiplier, so the test
        // fails there rather than at the purchase.
        var upgrade = economy.upgradesAvailable.First(u => u.rank == 0 && u.costType == CurrencyType.COIN && u.type == UpgradeType.PROFIT_MULTIPLIER);
        Assert.False(economy.BuyUpgrade(upgrade)); // not enough coins yet
        // Topping up by exactly the upgrade's cost is what lets the second BuyUpgrade succeed.
        economy.AddCoins(upgrade.cost);
        // Taken after the top-up, so both asserts below compare with the state just before the
        // purchase.
        BigInteger coins = economy.GetCoin(), perHex = economy.profitPerHex.Value;

        Assert.True(economy.BuyUpgrade(upgrade));
        Assert.Equal(coins - upgrade.cost, economy.GetCoin());
        Assert.Equal(perHex * new BigInteger(3), economy.profitPerHex.Value); // "Increase profits x3"
        Assert.DoesNotContain(upgrade, economy.upgradesAvailable);
    }

    [Fact]
    public void TheDistrictCardShowsTheRisingCostOfEachStructureBoughtOnIt()
    {
        // The card works against the economy of a full test world rather than a detached one.
        var world = StateTests.World(out _);
        var economy = world.economy;
        economy.BuyStructure(0); // the first one is placed on the map; those after it are bought on the card
        // This balance is large enough that neither click below is refused for lack of coins.
        economy.AddCoins(new BigInteger(100000));
        // There is no prefab, so each field the card uses is filled by hand. Several components
        // share one GameObject, and buyImage reuses buildingImage.
        var go = new GameObject("districtCard", typeof(RectTransform));
        var card = go.AddComponent<DistrictCardView>();
        card.rectTransform = (RectTransform)go.transform;
        card.mainButton = go.AddComponent<Button>();
        card.noBuildingBackground = new GameObject("noBuildingBackground");
        card.nameText = go.AddComponent<TextMeshProUGUI>();
        card.buildingImage = go.AddComponent<Image>();
        card.buyImage = card.buildingImage;
        card.buyButton = new GameObject("buyButton").AddComponent<Button>();
        card.costText = new GameObject("costText").AddComponent<TextMeshProUGUI>();
        card._Inject("0", 0);
        // This is the price shown after _Inject("0", 0), read before any purchase.
        string first = card.costText.text;

        // Each click buys one more, so structureCount goes from 1 to 3.
        card.buyButton.onClick.Invoke();
        card.buyButton.onClick.Invoke();

        Assert.True(economy.GetStructure(0).structureCount == 3);
        Assert.NotEqual(first, card.costText.text);
        // The text must match the economy's current cost in ToPrettyCoinString form, which means
        // the card refreshed after the clicks instead of keeping the first price.
        Assert.Equal(economy.GetStructure(0).cost.Value.ToPrettyCoinString(), card.costText.text);
        card.Destroy();
    }

    [Fact]
    public void RowLatitudesBeyondThePrecalculatedTableAreWalkedNotLookedUp()
    {
        // LatForY reads the precalculated table, so it is built first.
        HexGridMath.Initialize();
        Assert.Equal(0f, HexGridMath.LatForY(0));
        float north = HexGridMath.LatForY(70000); // beyond 89°N, where the table stops
        Assert.InRange(north, 80f, 90f);
        // The row numbers -100 and 100 give latitudes of equal size and opposite sign.
        Assert.Equal(-HexGridMath.LatForY(100), HexGridMath.LatForY(-100)); // south mirrors north
        Assert.True(HexGridMath.LatForY(-70000) < -80f);
    }
}
