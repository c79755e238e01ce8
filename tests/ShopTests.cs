/*
 * Tests the shops mostly end to end: scripts run through Play.Run against data folders prepared by
 * Built and Saved, and the printed dumps and log lines are searched. Built plays the first launch
 * once and quits, leaving a save. Saved copies that save, edits the stored PlayerModel through
 * CacheHandler and can add one run summary, so a reopened session starts with gems, hearts or a
 * past run already set. ShopStoreTests instead assembles a minimal MainManager, world state and
 * foreground popup in-process, initialises IAPManager and calls its buy methods directly. It
 * belongs to the EngineLoop xUnit collection, so it does not run in parallel with other tests in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The shops as a player meets them (issue 9): gem-priced products, the gem packs and the store (unpaid), the starter pack,
// the small shop, the buy-heart popup; then the store's answers under them.
public class ShopTests
{
    const string Shop = "UI/PopupContainer/shopPopup(Clone)";
    /// <summary>
    /// Only used with a prepared dataDir: a location and a wait are all a saved player needs to
    /// reach the main screen.
    /// </summary>
    const string Reopen = "location 48.8566 2.3522\nwait 3\n";

    // A player who built the hunting grounds of the first launch (at this location); a copy of the saved game for each test,
    // changed through the game's own save as a past session would have left it.
    internal static string Built(string location = "48.8566 2.3522")
    {
        var data = Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));
        // Replace swaps every occurrence of the default coordinate text in ToMainScreen for the
        // given one. If that exact text were absent, the script would still run, at the default
        // place. The three clicks buy the hunting grounds and confirm the onboarding, and quit
        // then saves.
        Play.Run(Play.ToMainScreen.Replace("48.8566 2.3522", location) + "click UI/footer(Clone)/leftButton\nwait 2\n" +
            "click UI/hexInspector(Clone)/cardContainer/districtCard(Clone)/buyButton\nwait 2\n" +
            "click UI/onboarding(Clone)/largeDoneButton\nwait 3\nquit\n", dataDir: data);
        return data;
    }

    /// <summary>
    /// Lazy&lt;T&gt; with only a factory is thread-safe, so the first-launch play-through runs at
    /// most once per test process, on the first Saved call without a from folder.
    /// </summary>
    static readonly Lazy<string> built = new Lazy<string>(() => Built());

    internal static string Saved(Action<PlayerModel> change, bool oneRun = false, string from = null)
    {
        var data = Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        // Only the top-level files are copied (GetFiles is not recursive). Edits then go to the
        // copy, and the shared source folder stays as Built left it.
        foreach (var file in Directory.GetFiles(from ?? built.Value)) File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        var players = new CacheHandler<PlayerModel>("player cache", Path.Combine(data, "players.dat"), 3);
        // The single stored player is read, changed by the caller and written back to players.dat.
        var player = players.GetSingleCache();
        change(player);
        players.Cache(player, true);
        // With oneRun, runCache.dat gets one summary that started 3600 s ago and lasted 600 s, so
        // the player has a run that ended 50 minutes before the test.
        if (oneRun)
            new CacheHandler<List<RunSummaryModel>>("run cache", Path.Combine(data, "runCache.dat"))
                .Cache(new List<RunSummaryModel> { new RunSummaryModel { startDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600, duration = 600 } }, true);
        return data;
    }

    [Fact]
    public void AGemPricedMultiplierIsExplainedBoughtWithGemsAndDoublesTheHeadersProfit()
    {
        // 1000 gems are seeded, and the explanation popup's buy button spends 300 of them. The
        // shop is closed afterwards so the header is dumped again with the new profit.
        var output = Play.Run(Reopen + "click UI/header(Clone)/shopButton\nwait 1\n" +
            "click " + Shop + "/columnGO2/premiumProductTemplate(Clone)#2/button\nwait 1\nscreen\n" +
            "click UI/ForegroundPopupContainer/rewardExplanationPopup(Clone)/buyButton\nwait 6\nscreen\n" +
            "click " + Shop + "/closeButton\nwait 2\nscreen\nquit\n", dataDir: Saved(p => p.premium = 1000));
        Assert.Contains("rewardText \"x2 coin multiplier forever\"", output);
        Assert.Contains("costText \"300\"", output);
        Assert.Contains("item=profit_multiplier1", output);
        // 1000 gems minus the 300 price leaves 700.
        Assert.Contains("premiumGemText \"700\"", output);
        Assert.Contains("premiumMultiplierText \"x2\"", output);
        Assert.Contains("coinPerLoopText \"722/HEX\"", output); // 361 before
    }

    [Fact]
    public void TooFewGemsForAProductAsksToBuySomeAndOpensTheGemTab()
    {
        // A fresh player with no gems opens the shop. Choosing the product raises the
        // insufficient-gems popup, whose right button switches the shop to its gem tab.
        var output = Play.Run(Play.ToMainScreen + "click UI/header(Clone)/shopButton\nwait 1\n" +
            "click " + Shop + "/columnGO1/premiumProductTemplate(Clone)/button\nwait 1\nscreen\n" +
            "click UI/ForegroundPopupContainer/genericPopup(Clone)/rightButton\nwait 1\nscreen\nquit\n");
        Assert.Contains("titleText \"INSUFFICIENT GEMS\"", output);
        Assert.Contains("premiumGemText \"0\"", output);
        Assert.DoesNotContain("Shop_Item_Bought", output);
        // Only the last shop dump is searched: the one printed after the popup's right button.
        var last = output.Substring(output.LastIndexOf("shopPopup(Clone)"));
        Assert.Contains("gemTab", last);
        Assert.DoesNotContain("premiumTab", last);
    }

    [Fact]
    public void GemPacksAndTheStarterPackShowTheStoresPricesAndAreNotSoldInThisBuild()
    {
        // The starter pack's buy popup is closed with its middle button. The right tab button then
        // opens the gem shop, where the first pack is tried.
        var output = Play.Run(Play.ToMainScreen + "click UI/header(Clone)/shopButton\nwait 1\nscreen\n" +
            "click " + Shop + "/starterPackView/buyButton\nwait 1\nscreen\n" +
            "click UI/ForegroundPopupContainer/genericPopup(Clone)/middleButton\nwait 1\n" +
            "click " + Shop + "/tabButtons/rightButton\nwait 1\n" +
            "click " + Shop + "/gemShopView/columnGO1/gemProductTemplate(Clone)/button\nwait 1\nscreen\nquit\n");
        Assert.Contains("costText \"$3.99\"", output); // the starter pack, x3 and 1150 gems
        Assert.Contains("gemText \"1150\"", output);
        Assert.Contains("costText \"BUY $4.99\"", output);
        Assert.Contains("costText \"BUY $109.99\"", output);
        Assert.DoesNotContain("ID=com.runanempire", output); // MainManager.UseIAP is off: nothing reaches the store
        // Split gives one more piece than there are matches. The "not available" message must
        // therefore appear exactly twice, once for the starter pack and once for the gem pack (3
        // pieces minus 1).
        Assert.Equal(2, output.Split("mainText \"Buying gems is not currently available\"").Length - 1);
        Assert.Contains("premiumGemText \"0\"", output);
    }

    [Fact]
    public void AGemUpgradeBeyondTheGemsOpensTheSmallShopWithTheCheapestPacksThatCoverIt()
    {
        var output = Play.Run(Reopen + "click UI/footer(Clone)/leftButton\nwait 2\n" +
            "click UI/hexInspector(Clone)/cardContainer/upgradeBuildingCard(Clone)#3/buyButton\nwait 1\nscreen\nquit\n",
            dataDir: Saved(p => p.premium = 20, oneRun: true)); // the gem building shows from the first run on
        Assert.Contains("nameText \"TOTEM POLE\"", output);
        var shop = output.Substring(output.IndexOf("smallShopPopup(Clone)"));
        Assert.Contains("mainText \"You need 50 more gems to buy \"Totem Pole\"\"", shop);
        // The gemGainedText lines are taken in dump order, and the first quoted value of each is
        // kept. The three cheapest packs covering the gap must come in this order.
        Assert.Equal(new[] { "550", "1150", "2400" }, shop.Split('\n').Where(l => l.Contains("gemGainedText")).Select(l => l.Split('"')[1]));
        Assert.Contains("costText \"$4.99\"", shop);
        Assert.Contains("bannerText \"needed\"", shop);
    }

    [Fact]
    public void WithoutHeartsStartOffersAHeartForGems()
    {
        var output = Play.Run(Reopen + "click UI/footer(Clone)/mainButton\nwait 1\nscreen\n" +
            "click UI/PopupContainer/buyHeartPopup(Clone)/buyButton\nwait 4\nscreen\n" +
            "click UI/header(Clone)/shopButton\nwait 1\nscreen\nquit\n",
            dataDir: Saved(p => { p.premium = 100; p.heart = 0; p.lastHeartDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }));
        Assert.Contains("Reason=No_Hearts", output);
        Assert.Contains("gemText \"100\"", output);
        Assert.Contains("costText \"50\"", output);
        Assert.Contains("premiumGemText \"50\"", output);
        // After the last header dump no buyHeartPopup is printed, so buying the heart closed the
        // popup.
        Assert.DoesNotContain("buyHeartPopup(Clone)", output.Substring(output.LastIndexOf("header(Clone)")));
    }
}

// The store behind the gem packs: IAPManager.Init and its answers.
[Collection("EngineLoop")]
public class ShopStoreTests
{
    static GameDesign Design() => StateTests.Design();

    // A new player's world with a foreground popup container, and the IAP manager initialised against the store.
    static IAPManager Store(out PlayerModel player)
    {
        // This setup mirrors StateTests.World without tiles or a run state. The design is loaded
        // before the economy is built from it.
        var design = Design();
        var main = BareMainManager.Use();
        main._clockManager = new ClockManager();
        main._stateManager = new StateManager();
        main._stateManager.worldState = new WorldState();
        player = PlayerModel.CreateNewPlayer(main._clockManager.seconds, "shop-player");
        var all = new AllPlayerModel
        {
            player = player, empire = new List<PlayerHexModel>(), castles = new List<CastleModel>(),
            economy = new Economy(main._clockManager.totalMilliseconds, design.economy, null),
            events = new List<WorldEvent>(), runs = new List<RunSummaryModel>(), externalRuns = new List<ExternalRunModel>()
        };
        // _LoadPlayer is non-public and reached through reflection. Every list in AllPlayerModel
        // is given as empty, not null.
        typeof(WorldState).GetMethod("_LoadPlayer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main._stateManager.worldState, new object[] { all });

        main._uiManager = new UIManager();
        // The foreground container needs a PopupAnimator whose two value animators and background
        // image are set.
        var go = new GameObject("foreground", typeof(RectTransform));
        var animator = go.AddComponent<PopupAnimator>();
        animator.positionAnimator = ValueAnimator.Create(go, 0);
        animator.overlayAlphaAnimator = ValueAnimator.Create(go, 0);
        animator.background = new GameObject("background", typeof(RectTransform)).AddComponent<Image>();
        main._uiManager.foregroundPopup = new PopupContainer(go);
        // The prefab store is created only if none exists yet, so it is shared between tests.
        if (PrefabStore.store == null) PrefabStore.store = new GameObject("store").AddComponent<PrefabStore>();

        var shop = new IAPManager();
        // Init gets a callback that does nothing. Each test receives a freshly initialised
        // manager.
        shop.Init(() => { });
        return shop;
    }

    [Fact]
    public void TheStorePricesTheCatalogueAndNoGemPackIsSoldWhileTheBuildDoesNotUseIAP()
    {
        var shop = Store(out var player);
        Assert.Equal("$4.99", IAPManager.IAPs[IAPManager.productIdHandfulOfGems].costString);
        Assert.Equal(109.99m, IAPManager.IAPs[IAPManager.productIdVaultOfGems].cost);
        Assert.Equal(300, IAPManager.premiumProducts[IAPManager.premiumProfitMultiplier1].gemCost);

        var failures = new List<string>();
        MainManager.instance._stateManager.worldState.onPurchaseFailure += failures.Add;
        // This is checked first because the rest of the test depends on the build not using IAP.
        Assert.False(Consts.USE_IAP);
        // The pile pack is marked as paid in StandInStore, so a refusal below cannot come from a
        // missing payment.
        StandInStore.MarkPaid(IAPManager.productIdPileOfGems);
        shop.BuyIAP(IAPManager.productIdPileOfGems); // the check stays in force: nothing reaches the store
        Assert.Empty(failures);
        Assert.Equal(0, player.premium);
        // Along with no failure event and no gems, the player's iaps list is never created.
        Assert.Null(player.iaps);
    }

    [Fact]
    public void AClosedShopStopsFollowingTheCoinsAndScience()
    {
        var main = MainManager.instance;
        main._iapManager = Store(out _);
        // Store only builds the foreground container, and the shop popup opens in this separate
        // one.
        var animator = UiTests.NewPopupAnimator();
        main._uiManager.popup = new PopupContainer(animator.gameObject);
        var assets = new GameObject("assets");
        // The parent is inactive, so the prefab placed under it stays inactive in the hierarchy
        // until it is instantiated.
        assets.SetActive(false);
        var prefab = new GameObject("shopPopup", typeof(RectTransform));
        prefab.transform.SetParent(assets.transform, false);
        // its UI as the host fills a saved prefab's
        typeof(Scene).GetMethod("Blank", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { prefab.AddComponent<PremiumShopPopupView>(), 0 });
        PrefabStore.store.shopPopup = prefab;
        var economy = main._stateManager.worldState.economy;

        PremiumShopPopupController.ShowPremiumShop("test");
        // Twenty frames let the opening animation finish before currentPopup is read.
        UiTests.Frames(20);
        var view = (PremiumShopPopupView)animator.currentPopup;
        economy.AddCoins(new BigInteger(1000));
        // While the shop is open, its coin text follows AddCoins.
        Assert.Equal(economy.GetCoin().ToPrettyCoinString(), view.coinText.text);
        string coins = view.coinText.text, science = view.scienceText.text;

        view.closeButton.onClick.Invoke();
        UiTests.Frames(20);
        // Unity's overloaded == reports a destroyed object as null, although the C# reference
        // still exists.
        Assert.True(view == null, "the closed shop is destroyed");
        economy.AddCoins(new BigInteger(5000));
        economy.AddAngels(new BigInteger(7));
        // Both texts stay as they were before the later gains, so no update still reaches the
        // closed view.
        Assert.Equal(coins, view.coinText.text);
        Assert.Equal(science, view.scienceText.text);
    }

    [Fact]
    public void ATimeWarpBoughtWithGemsPaysTheDaysOfEarningsItPromises()
    {
        var shop = Store(out var player);
        player.premium = 1000;
        var economy = MainManager.instance._stateManager.worldState.economy;
        economy.BuyStructure(0);
        economy.AddCoins(economy.GetStructure(0).info.managerCost);
        // With a manager the hunters earn without taps, so a time warp has earnings to pay.
        economy.BuyManager(0); // the hunters now earn while the player is away
        // Product costs are recalculated after the economy changed.
        shop.RecalculatePremiumProductCosts();
        // 24L keeps the product in long: 24 × 3600 × 1000 = 86,400,000 ms, one day.
        BigInteger promised = economy.EstimateEarning(24L * 3600 * 1000);
        BigInteger before = economy.GetCoin();

        shop.BuyPremiumProduct(IAPManager.premiumTimewarp1);

        Assert.True(promised > 0);
        Assert.Equal(before + promised, economy.GetCoin());
        // Gems drop by exactly the time warp's gem cost, and the product is recorded once in
        // premiumItems.
        Assert.Equal(1000 - IAPManager.premiumProducts[IAPManager.premiumTimewarp1].gemCost, player.premium);
        Assert.Equal(new[] { IAPManager.premiumTimewarp1 }, player.premiumItems);
    }
}
