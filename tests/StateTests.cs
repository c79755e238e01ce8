/*
 * Checks Economy, WorldState, RunState, HexGridMath and BigInteger in-process, without the
 * scripted host. Design returns GameDesign.design once it is set, and otherwise loads and
 * initialises the shipped asset. NewEconomy gives a detached economy. World refills MainManager's
 * managers, lays plains hexes in a 3x3 block of 16x16 tiles around a fixed point, and loads a
 * fresh player through the private _LoadPlayer. ShellTests and ShopTests reuse Design and World.
 * Tests that build a world hold gate because World replaces state on the shared
 * MainManager.instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The world, the run and the idle economy (area "state1"), through the game's own classes.
public class StateTests
{
    /// <summary>
    /// C# lock is reentrant on one thread, so a test holding gate can still call Design and World,
    /// which take it again.
    /// </summary>
    static readonly object gate = new object();
    const float LAT = 48.8566f, LON = 2.3522f;

    // The shipped GameDesign asset, read the way the host reads it.
    internal static GameDesign Design()
    {
        lock (gate)
        {
            // An already-set design is reused rather than loaded again.
            if (GameDesign.design != null) return GameDesign.design;
            var design = Scene.LoadDesign(); // as the host loads it
            design.Initialize();
            return design;
        }
    }

    static Economy NewEconomy()
    {
        return new Economy(0, Design().economy, null);
    }

    // MainManager (kept inactive: no scene to start) with the managers the states reach,
    // a fresh world state holding a new player, and the 3x3 tiles around Paris loaded.
    internal static WorldState World(out WorldContainer container)
    {
        Design();
        HexGridMath.Initialize();
        // Only the first call creates the MainManager and points the engine's data path at a
        // unique temp folder. Later calls reuse both.
        if (MainManager.instance == null)
        {
            EngineLoop.SetDataPath(Path.Combine(Path.GetTempPath(), "state-tests-" + Guid.NewGuid()));
            var go = new GameObject("StateTestsMain");
            go.SetActive(false);
            MainManager.instance = go.AddComponent<MainManager>();
        }
        var main = MainManager.instance;
        // Every call replaces the clock, location, state and run managers, so a world from an
        // earlier test is dropped.
        main._clockManager = new ClockManager();
        main._locationManager = new LocationManager();
        main._locationManager.Init(() => { });
        var stateManager = new StateManager();
        main._stateManager = stateManager;
        stateManager.worldState = new WorldState();
        stateManager.runState = new RunState();
        stateManager.runState.Initialize();

        // The private world container is read through reflection so tiles can be written into it
        // directly.
        container = (WorldContainer) typeof(WorldState).GetField("world", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stateManager.worldState);
        HexGridMath.LatLonToXY(LAT, LON, out int cx, out int cy);
        // Math.Floor rounds negative coordinates down: with cx = -20, -20 / 16f = -1.25 gives tile
        // -2, where an int cast would give -1. The loops cover the center tile and one tile on
        // each side.
        for (int tileX = (int) Math.Floor(cx / 16f) - 1; tileX <= (int) Math.Floor(cx / 16f) + 1; tileX++)
            for (int tileY = (int) Math.Floor(cy / 16f) - 1; tileY <= (int) Math.Floor(cy / 16f) + 1; tileY++)
            {
                var grid = new HexModel[16, 16];
                for (int x = 0; x < 16; x++)
                    for (int y = 0; y < 16; y++)
                        grid[x, y] = HexModel.CreateHex(tileX * 16 + x, tileY * 16 + y, TerrainType.Plains);
                // The first argument is the tile size and matches the 16x16 grid.
                container.SetWorldHexesInHexTile(16, tileX, tileY, grid);
            }

        var player = PlayerModel.CreateNewPlayer(main._clockManager.seconds, "player-1");
        var all = new AllPlayerModel
        {
            player = player, empire = new List<PlayerHexModel>(), castles = new List<CastleModel>(),
            economy = new Economy(main._clockManager.totalMilliseconds, Design().economy, null),
            events = new List<WorldEvent>(), runs = new List<RunSummaryModel>(), externalRuns = new List<ExternalRunModel>()
        };
        // The new player, with empty lists, is loaded the same way ShopStoreTests.Store does it.
        typeof(WorldState).GetMethod("_LoadPlayer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(stateManager.worldState, new object[] { all });
        return stateManager.worldState;
    }

    [Fact]
    public void BuyingAWorkerSpendsCoinsAndRaisesProduction()
    {
        var economy = NewEconomy();
        var hunters = economy.GetStructure(0);
        BigInteger cost = hunters.cost.Value;

        Assert.True(economy.BuyStructure(0));
        // The first structure is paid out of the design's startCoins.
        Assert.Equal(Design().economy.startCoins - cost, economy.GetCoin());
        Assert.Equal(1, hunters.structureCount);
        Assert.Equal(hunters.info.yieldPerHex, economy.profitPerHex.Value); // x1 castle (10) x1 science (100) / 1000

        economy.AddCoins(hunters.info.managerCost);
        Assert.True(economy.BuyManager(0)); // now it loops by itself
        BigInteger before = economy.GetCoin();
        BigInteger perLoop = hunters.profitPerLoop.Value;
        // loopDuration is in seconds and Simulate takes milliseconds.
        long loop = (long) (hunters.info.loopDuration * 1000);
        // 3.5 loops of time pay exactly 3 loops, and the half loop is left unpaid.
        economy.Simulate(3 * loop + loop / 2);
        Assert.Equal(before + 3 * perLoop, economy.GetCoin());
        Assert.Equal(3 * perLoop, economy.EstimateEarning(3 * loop));
    }

    [Fact]
    public void ManagedLoopsKeepTheirProgressAcrossUpdates()
    {
        var economy = NewEconomy();
        var hunters = economy.GetStructure(0);
        economy.BuyStructure(0);
        economy.AddCoins(hunters.info.managerCost);
        economy.BuyManager(0);
        BigInteger before = economy.GetCoin();
        long loop = (long) (hunters.info.loopDuration * 1000);
        // The steps add up to three loops (1.5 + 1/3 + 1/3 + 5/6) and end mid-loop, so progress
        // must carry from one Simulate to the next.
        foreach (long step in new long[] { loop * 3 / 2, loop / 3, loop / 3, loop * 5 / 6 }) economy.Simulate(step);
        Assert.Equal(before + 3 * hunters.profitPerLoop.Value, economy.GetCoin()); // three loops' time, three loops' coins
    }

    [Fact]
    public void PrestigeNeedsTheNextErasCoinsAndResetsTheEconomy()
    {
        var economy = NewEconomy();
        economy.BuyStructure(0);
        BigInteger required = economy.GetCoinRequirementToPrestige();
        Assert.Equal(Design().economy.eras[1].coinRequirement, required); // A/B share of the first era: 100%

        // One coin short of the requirement: Prestige is then ignored and the era stays at 0.
        economy.AddCoins(required - 1);
        Assert.False(economy.CanPrestige());
        economy.Prestige();
        Assert.Equal(0, economy.GetEraRank());

        economy.AddCoins(1);
        Assert.True(economy.CanPrestige());
        economy.Prestige();
        Assert.Equal(1, economy.GetEraRank());
        // After prestige the coins return to startCoins and the bought structure is gone.
        Assert.Equal(new BigInteger(Design().economy.startCoins), economy.GetCoin());
        Assert.True(economy.GetStructure(0).structureCount.IsZero);
    }

    [Fact]
    public void PrestigeAndResetShowTheFirstUnlockLevelAgain()
    {
        int first = Design().economy.unlockThresholds[0];
        foreach (bool prestige in new[] { true, false })
        {
            var economy = NewEconomy();
            var hunters = economy.GetStructure(0);
            economy.AddCoins(1000000000000000L);
            // first + 2 purchases pass the first unlock threshold, which puts the unlock level at
            // 1.
            for (int i = 0; i < first + 2; i++) Assert.True(economy.BuyStructure(0));
            Assert.Equal(1, hunters.reactUnlockLevel.Value);

            // Both paths, Force_Prestige and Reset(0), must clear the level and progress.
            if (prestige) economy.Force_Prestige(); else economy.Reset(0);
            Assert.Equal(0, hunters.reactUnlockLevel.Value); // the building cards show the first level again
            Assert.Equal(0f, hunters.upgradeProgress.Value);
            economy.AddCoins(1000000L);
            Assert.True(economy.BuyStructure(0));
            Assert.Equal(0, hunters.reactUnlockLevel.Value);
            // One purchase after the reset makes progress 1/first, for example 0.04 if the
            // threshold were 25.
            Assert.Equal(1f / first, hunters.upgradeProgress.Value);
        }
    }

    [Fact]
    public void CastlesAndScienceMultiplyProfit()
    {
        var economy = NewEconomy();
        economy.BuyStructure(0);
        BigInteger yield = economy.profitPerHex.Value;
        economy.ChangeCastleCount(1); // (1 + 1) * 10 instead of 10
        Assert.Equal(2 * yield, economy.profitPerHex.Value);
        economy.AddAngels(50); // + 50 * boost percent
        // Multiplying before dividing by 100 keeps BigInteger truncation to a single step: with 50
        // angels and boost p, the profit is 2 × yield × (100 + 50p) / 100.
        Assert.Equal(2 * yield * (100 + 50 * Design().economy.angelPercentageBoost) / 100, economy.profitPerHex.Value);
    }

    [Fact]
    public void LoadingAnotherSavedEconomyKeepsItsMultipliers()
    {
        var saved = NewEconomy();
        saved.BuyStructure(0);
        saved.AddAngels(50);
        saved.ChangeCastleCount(2);
        var current = NewEconomy(); // the economy already running when the player logs in
        // Reset(saved) takes over another economy's structures and multipliers in place of the
        // running one's.
        current.Reset(saved);
        Assert.Equal(1, current.GetStructure(0).structureCount);
        Assert.Equal(saved.profitPerHex.Value, current.profitPerHex.Value);
    }

    [Fact]
    public void PlacingRulesRefuseWithTheirReason()
    {
        lock (gate)
        {
            var world = World(out var container);
            HexGridMath.LatLonToXY(LAT, LON, out int x, out int y);
            // The hex three columns west is made water, and the hex three columns east gets a
            // castle owned by another player, with an id in "x_y" form.
            var water = world.GetHex(x - 3, y);
            water.terrainType = TerrainType.Water;
            var castleHex = world.GetHex(x + 3, y);
            castleHex.castle = new CastleModel { id = (x + 3) + "_" + y, x = x + 3, y = y, ownerName = "someone" };

            NoPlacingReason failed = NoPlacingReason.NONE;
            world.onFailedToPlaceStronghold += (reason, _, __) => failed = reason;
            world.PlaceSettlementForCurrent(water.x, water.y, true);
            Assert.Equal(NoPlacingReason.WATER, failed);

            bool placed = false;
            world.onPlaceStronghold += () => placed = true;
            world.PlaceSettlementForCurrent(x, y, true);
            Assert.True(placed);
            var settlement = world.GetSettlementHex();
            Assert.True(settlement.playerHex.IsSettlement());
            // A placed settlement starts with 1 CP.
            Assert.Equal(1, settlement.playerHex.CP);

            // On the settlement, arguments 1, 0 give OCCUPIED and 0, 0 give CURRENT_LOCATION. A
            // hex four rows away is not owned.
            Assert.Equal(NoPlacingReason.OCCUPIED, world.CanPlaceBuildingForCurrent(settlement, 1, 0, true));
            Assert.Equal(NoPlacingReason.CURRENT_LOCATION, world.CanPlaceBuildingForCurrent(settlement, 0, 0, true));
            Assert.Equal(NoPlacingReason.NO_OWNERSHIP, world.CanPlaceBuildingForCurrent(world.GetHex(x, y + 4), 1, 0, true));
            Assert.Equal(NoPlacingReason.CASTLE, world.CanPlaceBuildingForCurrent(castleHex, 1, 0, false));
        }
    }

    [Fact]
    public void PrestigeTurnsDistrictBuildingsIntoRuinsHoldingTheScience()
    {
        lock (gate)
        {
            var world = World(out var container);
            HexGridMath.LatLonToXY(LAT, LON, out int x, out int y);
            world.PlaceSettlementForCurrent(x, y, true);
            // The player gets a CP on the east neighbour, so that the building placed there is not
            // refused for lack of ownership.
            world.AddCP(x + 1, y, 1, world.currentPlayer.userId);
            world.PlaceBuildingForCurrent(x + 1, y, 1, 0); // the hunters' camp
            Assert.Equal(1, world.GetHex(x + 1, y).playerHex.district);

            var economy = world.economy;
            economy.AddCoins(economy.GetCoinRequirementToPrestige());
            // The science that prestige will store is read before prestige and must be nonzero.
            BigInteger science = economy.extraAngels.Value;
            Assert.True(science > 0);
            world.Prestige();

            Assert.Equal(1, economy.GetEraRank());
            var camp = world.GetHex(x + 1, y).playerHex;
            Assert.True(camp.isRuin && camp.HasStoredScience());
            Assert.Equal(science, camp.storedScience);
            // Only district buildings turn to ruins: the settlement stays as it was.
            Assert.False(world.GetSettlementHex().playerHex.isRuin);

            world.CollectScience(camp);
            // Collecting moves the ruin's stored science into reactAngels and removes the
            // building.
            Assert.Equal(science, economy.reactAngels.Value);
            Assert.False(camp.HasBuilding());
        }
    }

    [Fact]
    public void ARunOverHexesCapturesThemAndPaysPerHex()
    {
        lock (gate)
        {
            var world = World(out var container);
            var run = MainManager.instance._stateManager.runState;
            RunSummaryModel summary = null;
            run.onRunEnd += s => summary = s;
            world.economy.BuyStructure(0);

            // an imported run from an hour ago: 1.2 km east in 6 minutes
            var points = new List<RunPointModel>();
            // 37 points 10 s apart span 360 s. Each step east of 0.000456° of longitude is about
            // 33 m at this latitude, so 36 steps make about 1.2 km.
            double start = MainManager.instance._clockManager.seconds - 3600;
            for (int i = 0; i <= 36; i++)
                points.Add(new RunPointModel { lat = LAT, lon = LON + i * 0.000456, timestamp = start + i * 10, horizontalAccuracy = 5, velocity = 3.3f });
            // The run is processed under an id string and must end with RUN_END and a summary.
            run.ProcessRun("strava-1", points);

            Assert.NotNull(summary);
            Assert.Equal(RunModelState.RUN_END, run.state);
            Assert.InRange(summary.distanceRun, 1150f, 1250f);
            Assert.Equal(360, summary.duration);
            for (int i = 1; i < summary.actualRun.Count; i++) // 33 m gaps filled in with points at most 15 m apart
                Assert.True(LatLonMath.CompensatedLatLonDistance((float) summary.actualRun[i - 1].lat, (float) summary.actualRun[i - 1].lon, (float) summary.actualRun[i].lat, (float) summary.actualRun[i].lon) <= 15.5f);
            // Filling 33 m gaps with points at most 15 m apart gives more than 74 points.
            Assert.True(summary.actualRun.Count > 2 * points.Count);
            Assert.Single(summary.splits);
            // 360 s over about 1.2 km gives one split near 300 s per km.
            Assert.InRange(summary.splits[0], 290, 310); // ~5 min per km
            Assert.True(summary.runHexPath.Count >= 3);
            // The run pays profitPerHex once for each affected hex.
            Assert.Equal(summary.hexesAffectedCount * world.economy.profitPerHex.Value, summary.coinsCollected);

            var player = world.currentPlayer;
            world.ApplyRunEffects(player, null, summary, true, false);
            // Applying the run makes the player the owner of every hex on its path, and the run is
            // added to the player's history.
            Assert.All(summary.runHexPath, h => Assert.Equal(player.userId, world.GetHex(h.x, h.y).playerHex.ownerId));
            Assert.Equal(summary.runHexPath.Count, player.empireHexes.Count);
            Assert.Contains(summary, player.runs);
        }
    }

    [Fact]
    public void BigIntegerTestScenePrintsThePrettyForm()
    {
        var lines = new List<string>();
        // Only messages containing "=" are kept, which are the test scene's number lines.
        Application.LogCallback onLog = (message, stack, type) => { if (message.Contains("=")) lines.Add(message); };
        Application.logMessageReceived += onLog;
        var go = new GameObject("BigIntegerTest");
        try
        {
            go.AddComponent<BigIntegerTest>();
            // One frame lets the BigIntegerTest component run and log.
            EngineLoop.Frame(0.02f);
        }
        finally
        {
            // Unsubscribing in finally means a failed frame still does not leave the handler
            // capturing later logs.
            Application.logMessageReceived -= onLog;
            UnityEngine.Object.Destroy(go);
        }
        Assert.Contains("1 thousand=1,000", lines);
        Assert.Contains("4.54 billion=4.54B", lines);
        Assert.Contains("590 quintillion=590Qi", lines);
    }

    [Fact]
    public void BigIntegerCarriesAndPrintsInThePrettyForm()
    {
        // 21 nines plus 1 carries to 10^21, well beyond long.MaxValue (about 9.22 × 10^18).
        var big = new BigInteger("999999999999999999999") + 1;
        Assert.Equal("1" + new string('0', 21), big.ToNumberString());
        // 10^21 / 1000 = 10^18.
        Assert.Equal(new BigInteger("1000000000000000000"), big / 1000);
        Assert.True(big > long.MaxValue && 5 * big == big * 5L && big - big == 0);

        Assert.Equal("999,999", new BigInteger(999999).ToPrettyString());
        Assert.Equal("1.2M", new BigInteger(1200000).ToPrettyString());
        Assert.Equal("4.54B", new BigInteger(4540000000).ToString());
        // 590 × 10^18 is printed with the Qi suffix.
        Assert.Equal("590Qi", (590 * new BigInteger(1000000000000000000)).ToPrettyString());
        Assert.Equal("4.54 billion", new BigInteger(4540000000).ToLongPrettyCoinString());
        Assert.Equal("-1.234M", new BigInteger(-1234567).ToPrettyString());

        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, new PlayerHexModel { x = 1, y = 2, storedScience = big });
        stream.Position = 0;
        // The BinaryFormatter round trip shows that a BigInteger field of PlayerHexModel
        // serializes with its value intact.
        var back = (PlayerHexModel) new BinaryFormatter().Deserialize(stream);
        Assert.Equal(big, back.storedScience);
        Assert.True(back.HasStoredScience());
    }
}
