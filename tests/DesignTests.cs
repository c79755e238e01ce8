/*
 * Checks the shipped GameDesign asset and the code that reads it: the design's load-time error
 * log, the rules its tables must keep, gem-shop rewards applied to an Economy, AI balancing runs,
 * event JSON round trips, seeded map generation and the local save of player and economy.
 * LoadDesign loads and initialises a new design on each call, and some tests also store it in the
 * static GameDesign.design. StateWith wraps an economy in an otherwise uninitialised WorldState so
 * rewards can be executed on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The shipped game design, the gem-shop rewards, the balancing simulation and the local save of the models.
public class DesignTests
{
    // The GameDesign asset as the host loads it: the file's nested objects stand for the sub-assets it references.
    static GameDesign LoadDesign()
    {
        var design = Scene.LoadDesign(); // as the host loads it
        design.Initialize();
        return design;
    }

    // the design's own complaints (other tests may log at the same time)
    static List<string> DesignErrorsWhile(Action action)
    {
        var errors = new List<string>();
        Application.LogCallback onLog = (message, stack, type) =>
        {
            if (type == LogType.Error && (message.StartsWith("[EconomyInfo]") || message.StartsWith("[ArtDesign]") || message.StartsWith("[HexDesign]") || message.StartsWith("Redundant")))
                errors.Add(message);
        };
        Application.logMessageReceived += onLog;
        // The handler is removed in finally, so an action that throws does not leave it catching
        // later logs.
        try { action(); } finally { Application.logMessageReceived -= onLog; }
        return errors;
    }

    static WorldState StateWith(Economy economy)
    {
        // No WorldState constructor runs, so only economy is set; every other field keeps its
        // default value.
        var state = (WorldState) RuntimeHelpers.GetUninitializedObject(typeof(WorldState));
        typeof(WorldState).GetProperty("economy").SetValue(state, economy);
        return state;
    }

    [Fact]
    public void ShippedDesignLoadsAndHoldsItsRules()
    {
        GameDesign design = null;
        Assert.Empty(DesignErrorsWhile(() => design = LoadDesign()));
        var economy = design.economy;

        Assert.Equal(Economy.BUILDING_COUNT, economy.structures.Length);
        Assert.All(design.artDesign.eras, era => Assert.Equal(Economy.BUILDING_COUNT, era.producers.Length));
        // One more multiplier than thresholds: 3 thresholds need 4 multipliers, none of them 0.
        Assert.Equal(economy.unlockThresholds.Length + 1, economy.unlockMultipliers.Length);
        Assert.DoesNotContain(0, economy.unlockMultipliers);
        // Eras must not lower the highest building rank and must strictly raise the coin
        // requirement.
        for (var i = 1; i < economy.eras.Length; i++)
        {
            Assert.True(economy.eras[i].highestBuildingRank >= economy.eras[i - 1].highestBuildingRank);
            Assert.True(economy.eras[i].coinRequirement > economy.eras[i - 1].coinRequirement);
        }
        Assert.Equal(economy.upgrades.Length, economy.upgradeInfos.Count);
        // For every structure rank there must be a profit-multiplier upgrade costed in coins, one
        // in science and one in gems.
        foreach (var currency in new[] { CurrencyType.COIN, CurrencyType.SCIENCE, CurrencyType.PREMIUM })
            Assert.All(economy.structures, s => Assert.Contains(economy.upgrades, u => u.rank == s.rank && u.costType == currency && u.type == UpgradeType.PROFIT_MULTIPLIER));
        // a gem upgrade is paid with _cost.x gems
        Assert.All(economy.upgrades.Where(u => u.costType == CurrencyType.PREMIUM), u => Assert.Equal(new BigInteger(u._cost.x), u.cost));
        Assert.All(economy.upgrades, u => Assert.True(string.IsNullOrEmpty(u.dependOnId) || economy.upgradeInfos.ContainsKey(u.dependOnId)));
        // Each dependOnId must name a known upgrade, and one cost is pinned to a fixed value read
        // from the asset.
        Assert.Equal(new BigInteger("2000000"), economy.upgradeInfos["hunter_coin_2"].cost);

        // Every gem product the shop refers to by id must exist exactly once with a positive
        // price.
        foreach (var id in new[] { IAPManager.premiumTimewarp1, IAPManager.premiumTimewarp2, IAPManager.premiumTimewarp3, IAPManager.premiumProfitMultiplier1,
                     IAPManager.premiumProfitMultiplier2, IAPManager.premiumProfitMultiplier3, IAPManager.premiumClaimScience })
            Assert.True(design.IAPs.premiumProducts.Single(p => p.id == id).gemCost > 0);
        // Every TerrainType must have a named entry.
        Assert.All((TerrainType[]) Enum.GetValues(typeof(TerrainType)), t => Assert.False(string.IsNullOrEmpty(design.terrainInfos[t].name)));
    }

    [Fact]
    public void TimewarpPaysTheProfitOfItsDays()
    {
        var design = LoadDesign();
        var economy = new Economy(0, design.economy, null);
        economy.AddCoins(1000);
        Assert.True(economy.BuyStructure(0));
        Assert.True(economy.BuyManager(0));
        var before = economy.GetCoin();
        // 2 × 24 × 3600 × 1000 = 172,800,000 ms, the two days TimewarpReward(2) is given below.
        var expected = economy.EstimateEarning(2 * 24L * 3600L * 1000L);
        Assert.True(expected > 0);

        new TimewarpReward(2).Execute(StateWith(economy));

        // The coins rise by exactly the estimate for those two days, neither more nor less.
        Assert.Equal(before + expected, economy.GetCoin());
    }

    [Fact]
    public void PermanentMultiplierRewardsAddUp()
    {
        var design = LoadDesign();
        var economy = new Economy(0, design.economy, null);
        economy.AddCoins(100);
        economy.BuyStructure(0);
        var perHex = economy.profitPerHex.Value;
        var state = StateWith(economy);

        new PermanentMultiplierReward(2).Execute(state);
        Assert.Equal(2 * perHex, economy.profitPerHex.Value);
        // Multipliers add rather than multiply: 2 then 5 gives 7, not 10, and profit per hex is 7
        // times the original.
        new PermanentMultiplierReward(5).Execute(state);
        Assert.Equal(7, economy.GetPermanentMultiplier());
        Assert.Equal(7 * perHex, economy.profitPerHex.Value);
    }

    [Fact]
    public void ClaimScienceCreditsTheScienceEarnedSoFar()
    {
        var design = LoadDesign();
        var economy = new Economy(0, design.economy, null);
        // 4000000000 exceeds the int range, so the literal is a long.
        economy.AddCoins(4000000000L);
        var science = economy.extraAngels.Value;
        Assert.True(science > 1);

        new ClaimAngelReward().Execute(StateWith(economy));

        // ClaimAngelReward credits exactly the pending extraAngels value to reactAngels.
        Assert.Equal(science, economy.reactAngels.Value);
    }

    [Fact]
    public void EveryAiProfileAdvancesErasInTwelveWeeks()
    {
        var design = LoadDesign();
        foreach (var ai in AICollection.all)
        {
            var runner = new EconomyAIRunner(design.economy, ai);
            // Three runs of 4 weeks make 12; each profile must then be past era rank 0, and the
            // message names the one that was not.
            for (var month = 0; month < 3; month++) runner.RunAIForWeeks(4);
            Assert.True(runner.economy.GetEraRank() > 0, ai.name + " stayed in era " + runner.economy.GetEraRank());
        }
    }

    [Fact]
    public void CaptureTerrainEventSurvivesItsJsonAndFiresOnItsTerrainOnly()
    {
        GameDesign.design = LoadDesign();
        // The event goes through ListToJSON and back; its id must survive and its description is
        // rebuilt from the terrain.
        var json = WorldEvent.ListToJSON(new List<WorldEvent> { new CaptureTerrainEvent("ruins-1", "goal", TerrainType.Ruins) });
        var loaded = WorldEvent.JSONToList(json).Single();
        Assert.Equal("ruins-1", loaded.eventId);
        Assert.Equal("capture a ruins", loaded.description);

        var plains = HexModel.CreateHex(1, 2, TerrainType.Plains);
        var ruins = HexModel.CreateHex(1, 3, TerrainType.Ruins);
        // Only capturing a Ruins hex fires it: a capture on Plains does not, nor does a reset on
        // Ruins.
        Assert.False(loaded.afterActionHasOccured(new List<StateChange> { new ControlPointChange(plains, 0, true) }));
        Assert.False(loaded.afterActionHasOccured(new List<StateChange> { new HexChange(StateChangeType.HEX_RESET, ruins) }));
        Assert.True(loaded.afterActionHasOccured(new List<StateChange> { new ControlPointChange(ruins, 0, true) }));
    }

    [Fact]
    public void GeneratedTileIsTheSameForTheSameSeed()
    {
        string Tile(int seed)
        {
            var hexes = new HexModel[16, 16];
            for (var x = 0; x < 16; x++)
                for (var y = 0; y < 16; y++)
                    hexes[x, y] = HexModel.CreateHex(x, y, x == 0 ? TerrainType.Water : TerrainType.Plains);
            // Seeds Unity's global Random, so the generator draws the same numbers for the same
            // seed.
            UnityEngine.Random.InitState(seed);
            new RAE.WorldGeneration.Generator4(16).Generate(16, 3, 5, hexes);
            // The water column at x = 0 must come through generation unchanged.
            Assert.All(Enumerable.Range(0, 16), y => Assert.Equal(TerrainType.Water, hexes[0, y].terrainType));
            return string.Concat(hexes.Cast<HexModel>().Select(h => h.terrainType == TerrainType.Ruins ? "R" : "."));
        }

        // 3 ^ 5 is XOR, so both calls use seed 6 and must give the same 256-character ruin map.
        Assert.Equal(Tile(3 ^ 5), Tile(3 ^ 5));
        // Across three seeds at least one ruin must appear, so a generator that never makes ruins
        // fails.
        Assert.Contains("R", Tile(3 ^ 5) + Tile(7) + Tile(11));
    }

    [Fact]
    public void SavedModelsComeBackFromTheLocalSave()
    {
        GameDesign.design = LoadDesign();
        EngineLoop.SetDataPath(Directory.CreateTempSubdirectory("rae-save").FullName);
        var save = LocalSave.save;

        var player = PlayerModel.CreateNewPlayer(1000, "user-1");
        player.name = "runner";
        player.SetSettlement(-3, 40);
        save.CachePlayer(player);
        var economy = new Economy(0, GameDesign.design.economy, null);
        economy.AddCoins(500);
        economy.BuyStructure(0);
        save.CacheEconomy(economy);
        // Cached twice; the second save, with two structures, is the one GetEconomy must return.
        economy.BuyStructure(0);
        save.CacheEconomy(economy);

        var loadedPlayer = save.GetPlayer();
        Assert.Equal("runner", loadedPlayer.name);
        Assert.True(loadedPlayer.HasSettlement());
        Assert.Equal(40, loadedPlayer.settlementY);
        var loaded = save.GetEconomy();
        // The read economy is given the design through Load before its values are compared.
        loaded.Load(GameDesign.design.economy, null);
        Assert.Equal(economy.GetCoin(), loaded.GetCoin());
        Assert.Equal(new BigInteger(2), loaded.GetStructure(0).structureCount);
    }
}
