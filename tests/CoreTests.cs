/*
 * Exercises the game's core systems without booting a scene: local saves and their cache files,
 * the gem shop, the notification queue, world-state ownership changes and the state manager's
 * start-up. Each fixture sets MainManager.instance to one shared BareMainManager and fills in only
 * the managers its test touches, reaching private members such as WorldState._LoadPlayer and
 * MainController.rootController by reflection. Tests advance time by calling EngineLoop.Frame
 * themselves; the EngineLoop collection and the assembly-wide serial setting keep them apart,
 * since MainManager.instance, LocalSave and the shop's products are shared static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// MainManager without its scene boot (its own Awake and Update do nothing): the object the game's coroutines run on.
public class BareMainManager : MainManager
{
    void Awake() { }
    void Update() { }

    /// <summary>
    /// Created once and reused by every fixture in the process.
    /// </summary>
    static BareMainManager main;

    public static MainManager Use()
    {
        // Unity's overloaded == treats a destroyed component as null, so a destroyed one is
        // rebuilt; instance is set again on every call, so it points here even if something
        // replaced it since.
        if (main == null) main = new GameObject("CoreTestsMain").AddComponent<BareMainManager>();
        MainManager.instance = main;
        return main;
    }
}

// The game's local save: CacheHandler files (with their version and PlayerPrefs copy) and LocalSave.
[Collection("EngineLoop")]
public class CoreSaveTests
{
    // the phone's storage for this run (LocalSave keeps the folder it first saw)
    static readonly string dir = Path.Combine(Path.GetTempPath(), "rae-core-" + Guid.NewGuid().ToString("N"));

    public CoreSaveTests()
    {
        // dir is static, so every test of this class writes to the same folder and one test's
        // files can still be there for the next.
        EngineLoop.SetDataPath(dir);
    }

    static List<CastleModel> Castles(params string[] owners)
    {
        // One castle per owner, with id "i_(i+1)" at (i, i+1): Castles("ann", "bob") gives "0_1"
        // at (0, 1) and "1_2" at (1, 2).
        return owners.Select((o, i) => new CastleModel { id = i + "_" + (i + 1), x = i, y = i + 1, ownerName = o }).ToList();
    }

    [Fact]
    public void LocalSaveKeepsTheLatestSaveOfEachKind()
    {
        var save = LocalSave.save;
        save.CacheCastles(Castles("ann"));
        save.CacheEmpire(new List<PlayerHexModel> { new PlayerHexModel { x = 1, y = 2, district = 1 } });
        // The second CacheEmpire replaces the first instead of appending: two hexes come back with
        // districts 1 and 2, not three.
        save.CacheEmpire(new List<PlayerHexModel> { new PlayerHexModel { x = 1, y = 2, district = 1 }, new PlayerHexModel { x = 3, y = 4, district = 2 } });

        Assert.Equal("ann", save.GetCastles().Single().ownerName);
        Assert.Equal(new[] { 1, 2 }, save.GetEmpire().Select(h => h.district));

        // After ClearCache(true) the getters return null, not empty lists.
        save.ClearCache(true);
        Assert.Null(save.GetCastles());
        Assert.Null(save.GetEmpire());
    }

    [Fact]
    public void CacheOfAnOlderVersionIsDroppedWithItsFallback()
    {
        var path = Path.Combine(dir, "castles-test.dat");
        // The constructor's last argument is the cache version; this file is written as version 2.
        new CacheHandler<CastleModel>("test castles", path, 2).Cache(Castles("ann", "bob"), true);

        Assert.Equal(new[] { "ann", "bob" }, new CacheHandler<CastleModel>("test castles", path, 2).GetCache().Select(c => c.ownerName));

        // the game now expects version 3: the old file and its PlayerPrefs copy are both dropped
        Assert.Null(new CacheHandler<CastleModel>("test castles", path, 3).GetCache());
        Assert.False(File.Exists(path));
        // Reading again at the matching version 2 still finds nothing, so neither the file nor its
        // fallback survived.
        Assert.Null(new CacheHandler<CastleModel>("test castles", path, 2).GetCache());
    }

    [Fact]
    public void LostCacheFileIsReadBackFromPlayerPrefs()
    {
        var path = Path.Combine(dir, "castles-lost.dat");
        var handler = new CacheHandler<CastleModel>("lost castles", path, 1);
        // Cache(list, true) writes the list and Cache(item) adds one castle; with the file
        // deleted, GetCache rebuilds both from PlayerPrefs in the order they were cached.
        handler.Cache(Castles("ann"), true);
        handler.Cache(Castles("bob")[0]);
        File.Delete(path);

        Assert.Equal(new[] { "ann", "bob" }, handler.GetCache().Select(c => c.ownerName));
    }

    [Fact]
    public void EqualNumbersInASaveEachComeBackWithTheirOwnValue()
    {
        var economy = new Economy(0, StateTests.Design().economy, null);
        economy.GetStructure(0).AddStructure(3);
        economy.GetStructure(1).AddStructure(3);
        // Emptying coins first makes the coin total exactly 1000 whatever the new economy started
        // with.
        economy.RemoveAllCoins();
        economy.AddCoins(1000); // coins and lifetime coins both 1000

        LocalSave.save.CacheEconomy(economy);
        var loaded = LocalSave.save.GetEconomy();

        // Two counts of 3 and two totals of 1000 check that each saved field reads back its own
        // number even when the values are equal.
        Assert.Equal(new BigInteger[] { 3, 3 }, new[] { loaded.GetStructure(0).structureCount, loaded.GetStructure(1).structureCount });
        Assert.Equal(new BigInteger[] { 1000, 1000 }, new[] { loaded.GetCoin(), loaded.GetLifetimeCoin() });
    }
}

// The gem shop: premium products bought with the player's gems.
[Collection("EngineLoop")]
public class CoreShopTests
{
    // The shipped GameDesign asset, as the host loads it.
    static GameDesign Design() => StateTests.Design();

    // MainManager whose world holds a new player with these gems, and a shop of two products.
    static IAPManager Shop(int gems)
    {
        var design = Design();
        var main = BareMainManager.Use();
        main._clockManager = new ClockManager();
        main._stateManager = new StateManager();
        main._stateManager.worldState = new WorldState();
        var player = PlayerModel.CreateNewPlayer(main._clockManager.seconds, "core-player");
        player.premium = gems;
        var all = new AllPlayerModel
        {
            player = player, empire = new List<PlayerHexModel>(), castles = new List<CastleModel>(),
            economy = new Economy(main._clockManager.totalMilliseconds, design.economy, null),
            events = new List<WorldEvent>(), runs = new List<RunSummaryModel>(), externalRuns = new List<ExternalRunModel>()
        };
        // _LoadPlayer is private, so reflection is the only way to install the player, empty
        // empire, castles and economy from the AllPlayerModel.
        typeof(WorldState).GetMethod("_LoadPlayer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main._stateManager.worldState, new object[] { all });

        // premiumProducts is static: every later reader in the process sees these two products.
        IAPManager.premiumProducts = new Dictionary<string, PremiumProductModel>
        {
            { "x2", new PremiumProductModel { id = "x2", gemCost = 100, reward = new PermanentMultiplierReward(2) } },
            { "warp", new PremiumProductModel { id = "warp", gemCost = 50, reward = new TimewarpReward(1) } }
        };
        var shop = new IAPManager();
        // Fills each product's actualGemCost, which the tests read; for a player who bought
        // nothing it equals gemCost (100 for x2, 50 for warp).
        shop.RecalculatePremiumProductCosts();
        return shop;
    }

    [Fact]
    public void EachMultiplierBoughtMakesTheNextOneCostAQuarterMore()
    {
        var shop = Shop(1000);
        var player = MainManager.instance._stateManager.currentPlayer;
        Assert.Equal(100, IAPManager.premiumProducts["x2"].actualGemCost);

        // A purchase takes the current price (1000 − 100 = 900), applies the reward (a permanent
        // multiplier of 2), counts the multiplier bought, and raises the x2 price to 100 × 1.25 =
        // 125.
        shop.BuyPremiumProduct("x2");
        Assert.Equal(900, player.premium);
        Assert.Equal(1, player.multiplierBoughtCount);
        Assert.Equal(2, MainManager.instance._stateManager.worldState.economy.reactPermanentMultiplier.Value);
        Assert.Equal(125, IAPManager.premiumProducts["x2"].actualGemCost);

        shop.BuyPremiumProduct("x2");
        // The second multiplier is paid at its raised price: 900 − 125 = 775.
        Assert.Equal(775, player.premium);
        Assert.Equal(156, IAPManager.premiumProducts["x2"].actualGemCost); // 100 x 1.25^2, rounded down
        Assert.Equal(50, IAPManager.premiumProducts["warp"].actualGemCost); // other products keep their price
    }

    [Fact]
    public void AProductDearerThanTheGemsOwnedIsNotBought()
    {
        var shop = Shop(40);
        var player = MainManager.instance._stateManager.currentPlayer;

        // warp costs 50 against 40 gems and "unknown" is no product key; neither call throws,
        // takes gems or adds a premium item.
        shop.BuyPremiumProduct("warp");
        shop.BuyPremiumProduct("unknown");

        Assert.Equal(40, player.premium);
        Assert.Empty(player.premiumItems);
    }
}

// The UI state's queue of top notifications.
[Collection("EngineLoop")]
public class CoreUIStateTests
{
    readonly UIState state;
    readonly PopupContainer popup;
    readonly List<string> shown = new List<string>(), hidden = new List<string>();

    // The UI the queue looks at: a popup container and the main controller (in normal mode, no screen queued).
    public CoreUIStateTests()
    {
        var main = BareMainManager.Use();
        main.willClose = false;
        main._uiManager = new UIManager();
        var go = new GameObject("popups", typeof(RectTransform));
        var animator = go.AddComponent<PopupAnimator>();
        // The animator's fields are filled by hand because the object is built in code, not from a
        // prefab.
        animator.positionAnimator = ValueAnimator.Create(go, 0);
        animator.overlayAlphaAnimator = ValueAnimator.Create(go, 0);
        animator.background = new GameObject("background", typeof(RectTransform)).AddComponent<Image>();
        popup = main._uiManager.popup = new PopupContainer(go);
        // GetUninitializedObject makes a MainController without running any constructor; only
        // rootController is set, and the controller reaches UIManager through its private main
        // field.
        var controller = (MainController) RuntimeHelpers.GetUninitializedObject(typeof(MainController));
        typeof(MainController).GetField("rootController", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, new NormalRootController());
        typeof(UIManager).GetField("main", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main._uiManager, controller);

        state = new UIState();
        // Initialize runs before the handlers are attached; the two lists record notification
        // texts in the order the events fire.
        state.Initialize();
        state.onShowNotification += n => shown.Add(n.text);
        state.onHideNotification += n => hidden.Add(n.text);
    }

    // game time passes; the state updates each frame, as StateManager does
    void Wait(float seconds)
    {
        // Steps in 0.05 s frames, calling Update after each, until the running total reaches
        // seconds: Wait(0.3f) runs about six frames, float rounding in t possibly adding one.
        for (float t = 0; t < seconds; t += 0.05f)
        {
            EngineLoop.Frame(0.05f);
            state.Update();
        }
    }

    [Fact]
    public void NotificationsShowOneAtATimeFor2Point4Seconds()
    {
        state.AddNotification("first", null);
        state.AddNotification("second", null);
        Wait(0.3f);
        Assert.Equal(new[] { "first" }, shown);

        // About 2.6 s in, the first notification has had its 2.4 s and is hidden, and the second
        // has taken its place.
        Wait(2.3f);
        Assert.Equal(new[] { "first" }, hidden);
        Assert.Equal(new[] { "first", "second" }, shown);

        // About 5.1 s in, the second's 2.4 s have run out too.
        Wait(2.5f);
        Assert.Equal(new[] { "first", "second" }, hidden);
    }

    [Fact]
    public void ANotificationWaitsWhileAPopupIsShown()
    {
        var view = new GameObject("static", typeof(RectTransform)).AddComponent<StaticPopupView>();
        view.doneButton = new GameObject("done", typeof(RectTransform)).AddComponent<Button>();
        // While this popup is shown the queued notification stays unshown for 3 s; HidePopup
        // releases it and it shows within the next 3 s.
        popup.ShowPopup(view.gameObject, isPrefab: false);
        state.AddNotification("later", null);
        Wait(3f);
        Assert.Empty(shown);

        popup.HidePopup();
        Wait(3f);
        Assert.Equal(new[] { "later" }, shown);
    }
}

// The world state loading a player and changing its empire (WorldState, WorldContainer, WorldModel).
[Collection("EngineLoop")]
public class CoreWorldTests
{
    /// <summary>
    /// Looked up once and reused, since _LoadPlayer is private.
    /// </summary>
    static readonly MethodInfo loadPlayer = typeof(WorldState).GetMethod("_LoadPlayer", BindingFlags.NonPublic | BindingFlags.Instance);

    [Fact]
    public void APlayerLoadedWithoutEconomyOrEmpireGetsAFreshEconomyAndAnEmptyEmpire()
    {
        // The world this returns is discarded; the test builds a new WorldState on the MainManager
        // it reads next.
        StateTests.World(out _);
        var main = MainManager.instance;
        var state = main._stateManager.worldState = new WorldState();

        // Only player is set: a null economy and empire are expected to come out as a fresh
        // Economy and an empty empireHexes list.
        loadPlayer.Invoke(state, new object[] { new AllPlayerModel { player = PlayerModel.CreateNewPlayer(main._clockManager.seconds, "lost-1") } });
        Assert.NotNull(state.economy);
        Assert.Empty(state.currentPlayer.empireHexes);

        // loaded again after a reset: the state keeps its own economy
        var economy = state.economy;
        // After Reset, the second load keeps the very same Economy object while the player becomes
        // lost-2.
        state.Reset();
        loadPlayer.Invoke(state, new object[] { new AllPlayerModel { player = PlayerModel.CreateNewPlayer(main._clockManager.seconds, "lost-2") } });
        Assert.Same(economy, state.economy);
        Assert.Equal("lost-2", state.currentPlayer.userId);
    }

    [Fact]
    public void LosingAllPointsOfAShownHexIsAnOwnershipChange()
    {
        var state = StateTests.World(out _);
        var hex = state.GetAllHexes().First();
        var ownershipChanges = new List<bool>();
        state.onCPChange += (h, ownershipChange) => ownershipChanges.Add(ownershipChange);

        // +2 then −2 points on one hex take it from unowned to owned and back, and both steps
        // raise onCPChange with ownershipChange true.
        state.AddCP(hex.x, hex.y, 2, state.currentPlayer.userId);
        state.AddCP(hex.x, hex.y, -2, state.currentPlayer.userId);

        Assert.Null(hex.playerHex);
        Assert.Empty(state.currentPlayer.empireHexes);
        Assert.Equal(new[] { true, true }, ownershipChanges); // taken, then lost
    }

    [Fact]
    public void PrestigeTurnsBuildingsOutsideTheLoadedMapToRuinsToo()
    {
        var state = StateTests.World(out var container);
        var shown = state.GetAllHexes().First();
        // 1000 hexes along x puts this hex outside the loaded map, so it exists only in the
        // player's empire list.
        var far = new PlayerHexModel { x = shown.x + 1000, y = shown.y, ownerId = state.currentPlayer.userId, district = 1, building = 1, CP = 1 };
        shown.playerHex = new PlayerHexModel { x = shown.x, y = shown.y, ownerId = state.currentPlayer.userId, district = 2, building = 1, CP = 1 };
        state.currentPlayer.empireHexes.Add(far);
        state.currentPlayer.empireHexes.Add(shown.playerHex);

        // Cleared first, so the only HexReset read afterwards comes from the prestige call.
        container.ClearChanges();
        container.TurnNonMainDistrictBuildingToRuins(new BigInteger(101));

        Assert.True(far.isRuin && shown.playerHex.isRuin);
        // How the 101 science is split between the two ruins is not fixed here; only the sum is
        // checked.
        Assert.Equal(new BigInteger(101), far.storedScience + shown.playerHex.storedScience);
        var reset = Assert.Single(container.GetChanges().OfType<HexReset>());
        // The reset lists only the shown hex, since the far one has no HexModel on the map.
        Assert.Equal(new[] { shown }, reset.resetHexes);
    }
}

// Manager start-up: the state manager's first sync with the server.
[Collection("EngineLoop")]
public class CoreStartTests
{
    [Fact]
    public void FirstLaunchWhoseKeptAccountCannotBeFetchedStartsWithANewPlayer()
    {
        StateTests.Design();
        HexGridMath.Initialize();
        var main = BareMainManager.Use();
        main._clockManager = new ClockManager();
        var stateManager = main._stateManager = new StateManager();
        // a session kept from an earlier launch, but no player saved beside it; the server can't be reached
        LocalSave.save.ClearCache(true);
        // A session with tokens but no saved player is what Init finds on this launch.
        LocalSave.save.CacheSession(new PRISAREN.API.SessionResource { accessToken = "kept-access", refreshToken = "kept-refresh" });
        var serverUrl = PRISAREN.API.Resource.BASE_URL;
        // BASE_URL is static and the API tests set it too, so its old value is kept and restored
        // in finally.
        PRISAREN.API.Resource.BASE_URL = "http://127.0.0.1:1";
        try
        {
            var initialized = false;
            stateManager.Init(() => initialized = true);
            // At most 500 frames of 0.02 s with 2 ms sleeps; Init must call back within them even
            // though the fetch fails.
            for (var i = 0; i < 500 && !initialized; i++)
            {
                EngineLoop.Frame(0.02f);
                System.Threading.Thread.Sleep(2);
            }

            Assert.True(initialized);
            Assert.NotNull(stateManager.currentPlayer);
            Assert.NotNull(stateManager.worldState.economy);
        }
        finally
        {
            PRISAREN.API.Resource.BASE_URL = serverUrl;
            PRISAREN.API.SessionResource.Logout();
        }
    }
}
