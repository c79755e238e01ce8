using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// A run as a player makes it (issue 8): START, the countdown, location fixes along a loop capturing hexes, the
// run header, hold to finish, the post-run screens, share, payout; resuming after a restart, the run history
// and its replay; a player's second run (cancelled, at car speed, its earnings doubled with gems, around a castle); then the rules under them.
public class RunTests
{
    // From the main screen, the tutorial up to the START button: build the hunting grounds, hear the advisor,
    // answer the pre-run questions and choose the trial run.
    const string ToStart = Play.ToMainScreen +
        "click UI/footer(Clone)/leftButton\nwait 2\n" +
        "click UI/hexInspector(Clone)/cardContainer/districtCard(Clone)/buyButton\nwait 3\n" +
        "click UI/onboarding(Clone)/largeDoneButton\nwait 3\n" +
        "click UI/advisorTapListener(Clone)\nwait 3\nclick UI/advisorTapListener(Clone)\nwait 3\n" +
        "click UI/advisorTapListener(Clone)\nwait 3\nclick UI/advisorTapListener(Clone)\nwait 3\n" +
        "click UI/PopupContainer/preRunDirectionPopup(Clone)/choiceButtons0\nwait 1\n" +
        "click UI/PopupContainer/preRunDirectionPopup(Clone)/choiceButtons0\nwait 1\n" +
        "click UI/PopupContainer/preRunDirectionPopup(Clone)/choiceButtons0\nwait 1\n" +
        "click UI/PopupContainer/preRunDirectionPopup(Clone)/nextButton\nwait 1\n" +
        "click UI/PopupContainer/preRunDirectionPopup(Clone)/choiceButtons0\nwait 3\n" +
        "click UI/advisorTapListener(Clone)\nwait 2\n";

    /// <summary>
    /// The screen dump one second after START is where the countdown shows.
    /// </summary>
    const string Start = "click UI/footer(Clone)/mainButton\nwait 1\nscreen\nwait 5\n";

    // Hold to finish, then through the post-run screens: highlights, yield, run stats, replay, share.
    const string FinishAndPostRun =
        "hold 2 UI/footer(Clone)/mainButton\nwait 8\n" +
        "click UI/postRunHighlight(Clone)/globalButton\nclick UI/postRunHighlight(Clone)/button\nwait 1\nscreen\n" +
        "click UI/postRunHighlight(Clone)/button\nwait 3\nscreen\n" +
        "click UI/postRunYield(Clone)/okButton\nwait 3\nscreen\n" +
        "click UI/postRunRunStats(Clone)/button\nwait 3\n" +
        "click UI/postRunReplayUI(Clone)/skipButton\nwait 2\n";

    // A square loop of 800 m sides from the start point (north-east of it), a fix every 80 m at 5 m/s (or `seconds` apart).
    static string Loop(int fromSide = 0, int toSide = 4, int seconds = 16, double lat0 = 48.8566, double lon0 = 2.3522)
    {
        // Metres to degrees: 1/111320° of latitude per metre, and longitude divided by cos(lat).
        // At 48.8566° one metre is about 1.365e-5° of longitude.
        double mLat = 1 / 111320.0, mLon = 1 / (111320.0 * Math.Cos(lat0 * Math.PI / 180));
        // Metres east and north, going east, north, west, then home. The fifth corner closes the
        // square, so toSide can be at most 4.
        var corners = new[] { (0, 0), (800, 0), (800, 800), (0, 800), (0, 0) };
        var input = new StringBuilder();
        // Ten fixes per side, 80 m apart, starting at i = 1 so no corner is sent twice. With 16 s
        // per fix that is 5 m/s; with 4 s it is 20 m/s, 72 km/h.
        for (int side = fromSide; side < toSide; side++)
            for (int i = 1; i <= 10; i++)
            {
                double x = corners[side].Item1 + (corners[side + 1].Item1 - corners[side].Item1) * i / 10.0;
                double y = corners[side].Item2 + (corners[side + 1].Item2 - corners[side].Item2) * i / 10.0;
                // Six decimals is about 0.1 m. Invariant formatting keeps a dot decimal in any
                // locale.
                input.Append(FormattableString.Invariant($"location {lat0 + y * mLat:F6} {lon0 + x * mLon:F6}\nwait {seconds}\n"));
            }
        return input.ToString();
    }

    // A second run: the saved game of a player whose first run was 13 h ago (its cooldown over); START, the loop slide, the countdown.
    static string Rested(Action<PlayerModel> change, string from = null) =>
        ShopTests.Saved(p => { p.lastRunTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 13 * 3600; change(p); }, oneRun: true, from: from);

    const string SecondStart = "location 48.8566 2.3522\nwait 3\nscreen\nclick UI/footer(Clone)/mainButton\nwait 1\n" +
        "click UI/PopupContainer/runLoopSlidePopup(Clone)/doneButton\nwait 6\n";

    /// <summary>
    /// First countText in the text, commas dropped: "12,345" gives 12345.
    /// </summary>
    static long Coins(string screen) => long.Parse(Regex.Match(screen, "countText \"([0-9,]+)\"").Groups[1].Value.Replace(",", ""));

    /// <summary>
    /// The last match, the latest value printed. It throws when nothing matches.
    /// </summary>
    static long Number(string output, string pattern) => long.Parse(Regex.Matches(output, pattern).Last().Groups[1].Value.Replace(",", ""));

    [Fact]
    public void TheWatchStartsAndStopsARun()
    {
        var output = Play.Run(ToStart + "watch startRun\nwait 6\n" + Loop(0, 1) + "watch stopRun\nwait 8\nquit\n");
        Assert.Contains("Start_Run", output);
        Assert.Contains("[WatchConnector] hexCount", output);
        Assert.Contains("End_Run", output);
    }

    [Fact]
    public void LoopRunCapturesHexesShowsThePostRunScreensAndPaysAfterSubmit()
    {
        var output = Play.Run(ToStart + "screen\n" + Start + Loop() + "screen\n" + FinishAndPostRun +
            "click UI/postRunShare(Clone)/shareButton\nwait 2\nclick UI/postRunShare(Clone)/closeButton\nwait 10\nscreen\nquit\n");
        var before = output.Substring(0, output.IndexOf("Start_Run"));
        // The coins shown in the last header before the run started.
        var coinsBefore = Coins(before.Substring(before.LastIndexOf("header(Clone)")));
        Assert.Contains("runCountdown(Clone)", output);

        // the run header counts the hexes walked and their coins; the run ends as a loop with those hexes
        var hexes = Number(output, "hexText \"(\\d+)\"");
        Assert.True(hexes >= 6, "hexes " + hexes);
        // Four 800 m sides make 3.2 km, hence 3.0 to 3.2.
        Assert.Matches("End_Run .*Distance=3\\.[0-2].*Hexes=" + hexes + ", Is_Loop=True", output);
        Assert.Contains("label \"Total hexes affected\"", output);
        var paid = Number(output, "totalGoldText \"\\+([0-9,]+)\"");
        Assert.Matches("distanceText \"3\\.[0-2][0-9]KM\"", output);
        Assert.Contains("numberText \"3\"", output); // three 1 km splits
        Assert.Contains("[NativeShare] share sheet: My run!", output);
        Assert.Contains("[WatchConnector] hexCount: " + hexes, output); // the watch follows the run
        Assert.Contains("[WatchConnector] stopRun: stopRun", output);
        Assert.Contains("Run_Replay", output);

        // back on the main screen the coins of the run are paid
        var after = output.Substring(output.LastIndexOf("Run_Replay"));
        // The first header after the replay must show the old coins plus the run's payout.
        Assert.Equal(coinsBefore + paid, Coins(after.Substring(after.IndexOf("header(Clone)"))));
        Assert.Contains("header(Clone)", after);
    }

    [Fact]
    public void RunResumedAfterRestartEndsAndIsListedAndReplayedInTheHistory()
    {
        var data = Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));
        // The first session quits mid-run after two sides, 1.6 km. The second session uses the
        // same data folder and resumes it.
        var first = Play.Run(ToStart + Start + Loop(0, 2) + "screen\nquit\n", dataDir: data);
        var hexes = Number(first, "hexText \"(\\d+)\"");
        var distance = Regex.Matches(first, "distanceText \"([0-9.]+KM)\"").Last().Groups[1].Value;

        var again = Play.Run("location 48.8566 2.3522\nwait 4\nscreen\n" +
            "click UI/PopupContainer/genericPopup(Clone)/rightButton\nwait 3\nscreen\n" + FinishAndPostRun +
            "click UI/postRunShare(Clone)/closeButton\nwait 10\n" +
            "click UI/header(Clone)/runsButton\nwait 3\nscreen\n" +
            "click UI/runHistoryPopup(Clone)/historyContainer/runTemplate(Clone)/button\nwait 3\nscreen\nquit\n", dataDir: data);
        Assert.Contains("titleText \"BACK UP RUN\"", again);
        Assert.Contains("hexText \"" + hexes + "\"", again);
        Assert.Contains("distanceText \"" + distance + "\"", again);
        Assert.Contains("End_Run", again);

        // the history lists the run with its hexes and coins, and inspecting it replays it on the map
        var history = again.Substring(again.LastIndexOf("runHistoryPopup(Clone)"));
        Assert.Contains("runTemplate(Clone)", history);
        Assert.Matches("coinText \"\\+[0-9,]+\"", history);
        Assert.Contains("postRunEndFlag(Clone)", history);
        Assert.DoesNotContain("NullReferenceException", again);
    }

    // A player of the castle era settled in the stand-in map's town (where the stand-in server has its castles), a run behind them.
    static string CastleEraPlayer()
    {
        var data = Rested(p => { }, ShopTests.Built("47.266 11.40"));
        var design = StateTests.Design().economy;
        var economies = new CacheHandler<Economy>("economy cache", Path.Combine(data, "economy.dat"), 1);
        var economy = economies.GetSingleCache();
        economy.Load(design, null);
        while (economy.GetEraRank() < design.castleEra) economy.Force_Prestige();
        economy.AddStructure(0, 1);
        economies.Cache(economy, true);
        return data;
    }

    [Fact]
    public void ALoopAroundAFreeCastleCapturesItForThePlayerWhoSignsUpToHoldIt()
    {
        var output = Play.Run("location 47.266 11.40\nwait 3\nscreen\nclick UI/advisor(Clone)/button\nwait 1\n" +
            "click UI/footer(Clone)/mainButton\nwait 1\nclick UI/PopupContainer/runLoopSlidePopup(Clone)/doneButton\nwait 6\n" +
            Loop(lat0: 47.266, lon0: 11.40) + FinishAndPostRun + "click UI/postRunShare(Clone)/closeButton\nwait 3\nscreen\n" +
            "click UI/advisor(Clone)/button\nwait 1\n" + ShellTests.SignUp("castellan", "castellan@example.org", "secret123") +
            "wait 2\nclick UI/PopupContainer/privacyPolicyPopup(Clone)/button\nwait 12\nscreen\n" +
            "click UI/header(Clone)/settingsButton\nwait 1\n" + ShellTests.LogOutAndLogInAgain("castellan@example.org", "secret123") +
            "wait 2\nscreen\nquit\n", dataDir: CastleEraPlayer());
        Assert.Contains("text \"My liege, our empire is now strong enough to capture castles!", output);
        Assert.Contains("Castles_Captured=1", output);
        Assert.Contains("text \"Fantastic, you captured our empire's first castle!", output); // no email yet: sign up to hold it
        var perHex = Regex.Matches(output, "coinPerLoopText \"([0-9,]+)/HEX\"").Select(m => long.Parse(m.Groups[1].Value.Replace(",", ""))).ToList();
        Assert.Equal(2 * perHex.First(), perHex.Last()); // the castle doubles the profit per hex
        // logged in again, the server gives back the player's castle (the last profit per hex above is also after this login)
        var loggedIn = output.Substring(output.LastIndexOf("[StateManager] Player created!"));
        Assert.Matches("castleIndicator\\s+button \\[button\\]\\s+label\\s+countText \"1\"", loggedIn);
    }

    [Fact]
    public void ACancelledRunGivesItsHeartBackSoTheLastHeartStartsAnotherRun()
    {
        // The player is on their last heart. The cancelled run must return it, so the second START
        // works without No_Hearts: two Start_Run and no End_Run.
        var output = Play.Run(SecondStart + Loop(0, 1) + "click UI/footer(Clone)/leftButton\nwait 1\nscreen\n" +
            "click UI/PopupContainer/genericPopup(Clone)/leftButton\nwait 3\nclick UI/footer(Clone)/mainButton\nwait 1\nscreen\nquit\n",
            dataDir: Rested(p => { p.heart = 1; p.lastHeartDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }));
        Assert.Contains("titleText \"CANCEL RUN\"", output);
        Assert.Contains("Run_Declined Reason=Cancelled", output);
        Assert.DoesNotContain("No_Hearts", output);
        Assert.DoesNotContain("End_Run", output);
        Assert.Equal(2, Regex.Matches(output, "Start_Run").Count);
    }

    [Fact]
    public void ASecondRunAtCarSpeedAsksAboutTransportAndPaysNothing()
    {
        // Fixes every 4 s make 20 m/s, car speed.
        var output = Play.Run(SecondStart + Loop(0, 4, 4) + "hold 2 UI/footer(Clone)/mainButton\nwait 3\nscreen\n" +
            "click UI/PopupContainer/genericPopup(Clone)/rightButton\nwait 8\nclick UI/postRunHighlight(Clone)/button\nwait 1\n" +
            "click UI/postRunHighlight(Clone)/button\nwait 10\nscreen\nquit\n", dataDir: Rested(p => { }));
        Assert.Contains("titleText \"WOAH THERE\"", output);
        Assert.Matches("End_Run .*Cheat=Admitted, Hexes=([7-9]|1[0-9])", output);
        Assert.DoesNotContain("doubleRunPopup", output);
        // First and last header show the same coins, so the admitted run paid nothing.
        Assert.Equal(Coins(output.Substring(output.IndexOf("header(Clone)"))), Coins(output.Substring(output.LastIndexOf("header(Clone)"))));
    }

    [Fact]
    public void DoublingASecondRunsEarningsSpendsTheGemsAndPaysTwiceTheCoinsOnce()
    {
        const string Double = "UI/PopupContainer/doubleRunPopup(Clone)/mainButton";
        // The extra clicks on the double button must charge 100 gems and double the coins only
        // once.
        var output = Play.Run(SecondStart + Loop() + FinishAndPostRun + "click UI/postRunShare(Clone)/closeButton\nwait 3\nscreen\n" +
            "click " + Double + "\nwait 1\nscreen\nclick " + Double + "\nclick " + Double + "\nwait 10\nscreen\nquit\n",
            dataDir: Rested(p => p.premium = 1000));
        var earned = long.Parse(Regex.Match(output, "runEarningText \"([0-9,]+)\"").Groups[1].Value.Replace(",", ""));
        Assert.Contains("mainButtonText \"DOUBLE EARNING (100 GEMS)\"", output);
        Assert.Contains("titleText \"EARNINGS DOUBLED!\"", output);
        // The first runEarningText is the plain earning and the last is the doubled one.
        Assert.Equal(2 * earned, Number(output, "runEarningText \"([0-9,]+)\""));
        var after = output.Substring(output.LastIndexOf("header(Clone)"));
        Assert.Equal(Coins(output.Substring(output.IndexOf("header(Clone)"))) + 2 * earned, Coins(after));
        var gems = 1000 - 100 + Number(output, "Gem_Collected=(\\d+)"); // the run's gem crates are added
        Assert.Matches("gemIndicator\\s+button \\[button\\]\\s+label\\s+countText \"" + gems + "\"", after);
    }

    [Fact]
    public void CancellingARunGivesItsHeartBackAndKeepsNoBackup()
    {
        var world = StateTests.World(out _);
        var run = MainManager.instance._stateManager.runState;
        var hearts = world.currentPlayer.heart;
        bool? forgotForCheating = null;
        run.onRunForget += cheating => forgotForCheating = cheating;

        run.StartRun(null, false); // as RunRootController starts a run: it takes a heart
        // StartRun takes no heart itself; the test consumes one as RunRootController does.
        world.ConsumeHeart();
        Assert.Equal(RunModelState.RUNNING, run.state);
        Assert.Equal(hearts - 1, world.currentPlayer.heart);

        run.EndRunAndForget();
        Assert.Equal(RunModelState.OFF, run.state);
        Assert.Equal(hearts, world.currentPlayer.heart);
        Assert.False(run.hasBackup);
        Assert.False(forgotForCheating);
        Assert.False(world.currentPlayer.UnderRunCooldown);
    }

    [Fact]
    public void AnImportedRunIsProcessedUnderTheRunCooldownAndStopsTheLocationService()
    {
        var world = StateTests.World(out _);
        var run = MainManager.instance._stateManager.runState;
        // A run a moment ago puts the player under the run cooldown, yet the imported run is still
        // processed.
        world.currentPlayer.lastRunTime = MainManager.clockManager.seconds; // ran a moment ago
        RunSummaryModel summary = null;
        run.onRunEnd += s => summary = s;

        // an imported 1 km due north at 4 m/s, a point every 100 m, an hour ago
        long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600;
        // 11 points 100 m and 25 s apart: 1 km in 250 s, 4 m/s.
        run.ProcessRun("strava-1", Enumerable.Range(0, 11).Select(i => new RunPointModel { lat = 48.8566 + i * 100 / 111320.0, lon = 2.3522, timestamp = start + i * 25 }).ToList());
        Assert.Equal(RunModelState.RUN_END, run.state);
        Assert.True(summary.runHexPath.Count >= 3, "hexes " + summary.runHexPath.Count);
        Assert.Equal(250, summary.duration);

        // the run is over: the background location service records no more fixes
        var service = RAE.Location.LocationServiceFactory.GetService();
        // Fixes are counted by "latitude" in the service's dump before and after a new location.
        // An equal count means none were recorded.
        int fixes = Regex.Matches(service.getLocations(0), "latitude").Count;
        UnityEngine.EngineLoop.SetLocation(48.87, 2.36, 5);
        Assert.Equal(fixes, Regex.Matches(service.getLocations(0), "latitude").Count);
    }

    // A post-run view as its prefab has it (blank UI parts), on a world with a new player and a UI of the phone's height.
    static T PostRunView<T>(out WorldState world) where T : UnityEngine.Component
    {
        world = StateTests.World(out _);
        var ui = MainManager.instance._uiManager = new UIManager();
        var uiGO = new UnityEngine.GameObject("UI", typeof(UnityEngine.RectTransform));
        uiGO.GetComponent<UnityEngine.RectTransform>().sizeDelta = new UnityEngine.Vector2(1080, 1920);
        // The UI root and the prefab blanking are private, so they are set and called by
        // reflection. Renaming either breaks this helper.
        typeof(UIManager).GetField("uiGOTransform", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ui, uiGO.GetComponent<UnityEngine.RectTransform>());
        var view = new UnityEngine.GameObject(typeof(T).Name, typeof(UnityEngine.RectTransform)).AddComponent<T>();
        typeof(Scene).GetMethod("Blank", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { view, 0 });
        return view;
    }

    [Fact]
    public void TappingTheRunStatsButtonTwiceWhileTheySlideOutStartsOneReplay()
    {
        var view = PostRunView<PRISAREN.Views.PostRun.PostRunRunStatsView>(out _);
        int replays = 0;
        // The callback destroys the view as the replay starts. The second tap 0.05 s later, while
        // it slides out, must not start another.
        view.Setup(() => { view.Destroy(true); replays++; }, new RunSummaryModel()); // as PostRunController goes on to the replay
        view.button.onClick.Invoke();
        UnityEngine.EngineLoop.Frame(0.05f);
        view.button.onClick.Invoke();
        Assert.Equal(1, replays);
    }

    [Fact]
    public void TheEmpireStatsCountTheRunsHexesClaimedAndReinforced()
    {
        var view = PostRunView<PRISAREN.Views.PostRun.PostRunEmpireStatsView>(out var world);
        HexGridMath.LatLonToXY(48.8566f, 2.3522f, out int x, out int y);
        world.PlaceSettlementForCurrent(x, y, true); // the player's own hex
        view.Setup(() => { }, new RunSummaryModel
        {
            runHexPath = new List<RunHexModel> { new RunHexModel(x, y, 0, 3), new RunHexModel(x + 1, y, 25, 3), new RunHexModel(x + 2, y, 50, 3) },
            hexSurrounded = new List<Point> { new Point(x + 1, y + 1) },
        });
        // 30 frames of 0.05 s give the view 1.5 s to fill in its texts.
        for (int i = 0; i < 30; i++) UnityEngine.EngineLoop.Frame(0.05f);
        Assert.Equal("3", view.hexesClaimedText.text);
        Assert.Equal("1", view.hexesReinforcedText.text);
        // Three path hexes plus one surrounded hex.
        Assert.Equal("4", view.hexesAffectedText.text);
    }

    [Fact]
    public void SplitsAreTheSecondsOfEachFullKilometreOrMile()
    {
        // 2.5 km due north at 4 m/s, a point every 100 m
        var points = Enumerable.Range(0, 26).Select(i => new RunPointModel { lat = 48.8566 + i * 100 / 111320.0, lon = 2.3522, timestamp = 1000 + i * 25 }).ToList();
        var metric = SplitCalculator.Calculate(points, false);
        Assert.Equal(2, metric.Count);
        Assert.All(metric, s => Assert.InRange(s, 245, 255));
        // 2.5 km holds one full mile of 1609 m.
        Assert.Single(SplitCalculator.Calculate(points, true));
        // Five points span only 400 m, so there is no full kilometre.
        Assert.Empty(SplitCalculator.Calculate(points.Take(5).ToList(), false));
        Assert.Empty(SplitCalculator.Calculate(null, false));
    }
}
