/*
 * Shows one upgrade card for a district's coin slot (building 2), science slot (building 4) or gem
 * slot (building 3), and buys that slot's next available profit-multiplier upgrade when its button
 * is pressed. OnCreate connects the card to the economy. Adding or removing an available upgrade
 * of this district's rank, any premium change, or placing a shop or library calls Reset, which
 * re-reads the state and redraws the card. Reset also keeps at most one live currency subscription
 * in canBuyDisposable, and that subscription tints the buy button. OnDestroy undoes the
 * subscriptions and event handlers added in OnCreate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Foundation.Math;
using System;
using UniRx;
using Foundation.Tasks;
using System.Linq;

public class UpgradeBuildingCardView : BuildingCardView
{
    public Color buyEnabledColor;
    public Color buyDisabledColor;
    public Color noBuildingColor;
    public GameObject noBuildingBackground;
    public TMP_Text nameText;
    public Image buildingImage;
    public GameObject footerGO;
    public Graphic buyImage;
    public TMP_Text descriptionText;
    public TMP_Text buyLabelText;
    public Button buyButton;
    public Image costIcon;
    public TMP_Text costText;
    public GameObject fullUpgradeGO;

    CompositeDisposable disposables;
    /// <summary>
    /// Currency subscription for the current upgrade. Reset disposes it before making a new one, so
    /// the cost of an earlier upgrade no longer drives the buy color.
    /// </summary>
    IDisposable canBuyDisposable;

    /// <summary>
    /// Set by Reset: the next available upgrade for this slot (null when none remain), the product
    /// of owned multipliers, and whether nothing has been bought in the slot yet.
    /// </summary>
    UpgradeInfo upgrade;
    int multiplier;
    bool buyNew;

    public override void OnCreate()
    {
        disposables = new CompositeDisposable();

        var economy = stateManager.worldState.economy;

        // Draws the card once before any change arrives.
        Reset();

        // Upgrade ranks are zero-based while district is one-based, hence district - 1 here and
        // throughout.
        economy.upgradesAvailable.ObserveRemove().Subscribe((v) =>
        {
            if(currentPlayer != null && v.Value.rank == district - 1)
            {
                Reset();
            }
        }).AddTo(disposables);

        economy.upgradesAvailable.ObserveAdd().Subscribe((v) =>
        {
            if (currentPlayer != null && v.Value.rank == district - 1)
            {
                Reset();
            }
        }).AddTo(disposables);

        buyButton.onClick.AddListener(() =>
        {
            if (upgrade != null)
            {
                // The purchase counts as the first building only when nothing has been bought in
                // this slot and the era rank is 0.
                bool isFirstBuilding = buyNew && stateManager.worldState.economy.GetEraRank() == 0;
                if (stateManager.worldState.BuyUpgrade(upgrade, isFirstBuilding))
                {
                    // On success, selects this district's hex with the slot's building and stops.
                    stateManager.uiState.SelectHexWithBuilding(district, building);
                    return;
                }
            }
            // Reached when the purchase fails or there is no upgrade. For a gem upgrade the player
            // cannot afford, it opens the small shop with the upgrade cost.
            if(upgrade.costType == CurrencyType.PREMIUM && upgrade.cost > currentPlayer.premium)
            {
                string buildingName = Buildings.GetName(district, building);
                SmallShopPopupController.ShowSmallShop(BigInteger.ToInt32(upgrade.cost), "You need " + upgrade.cost.ToPrettyString() + " more gems to buy \"" + buildingName + "\"", "insufficient-gems-to-buy-upgrade-building", false);
            }
        });

        stateManager.worldState.premiumSubject.Subscribe(_ =>
        {
            Reset();
        }).AddTo(disposables);

        // Placing a shop or a library refreshes only the matching slot; see HandlePlaceShop and
        // HandlePlaceLibrary.
        stateManager.worldState.onPlaceShop += HandlePlaceShop;
        stateManager.worldState.onPlaceLibrary += HandlePlaceLibrary;
    }

    private void Reset()
    {
        // Re-enabled first because an earlier Reset may have hidden the card.
        gameObject.SetActive(true);
        if (canBuyDisposable != null)
        {
            canBuyDisposable.Dispose();
            canBuyDisposable = null;
        }

        var economy = stateManager.worldState.economy;
        Structure structure = economy.GetStructure(district - 1);
        StructureInfo structureInfo = structure.info;

        upgrade = null;
        CurrencyType costType = CurrencyType.COIN;

        // Each slot takes the first available upgrade in its own currency. A building number other
        // than 2, 3 or 4 leaves upgrade null and costType as COIN.
        if (building == 2)
        {
            upgrade = economy.upgradesAvailable.FirstOrDefault(u => (u.rank == district - 1 && u.costType == CurrencyType.COIN && u.type == UpgradeType.PROFIT_MULTIPLIER));
            costType = CurrencyType.COIN;

            nameText.text = structureInfo.coinUpgradeName.ToUpper();
            buildingImage.sprite = GameDesign.design.artDesign.GetSprite(district, building);
        }
        else if (building == 4)
        {
            upgrade = economy.upgradesAvailable.FirstOrDefault(u => (u.rank == district - 1 && u.costType == CurrencyType.SCIENCE && u.type == UpgradeType.PROFIT_MULTIPLIER));
            costType = CurrencyType.SCIENCE;

            nameText.text = structureInfo.scienceUpgradeName.ToUpper();
            buildingImage.sprite = GameDesign.design.artDesign.GetSprite(district, building);

        }
        else if (building == 3)
        {
            upgrade = economy.upgradesAvailable.FirstOrDefault(u => (u.rank == district - 1 && u.costType == CurrencyType.PREMIUM && u.type == UpgradeType.PROFIT_MULTIPLIER));
            costType = CurrencyType.PREMIUM;

            nameText.text = structureInfo.gemUpgradeName.ToUpper();
            buildingImage.sprite = GameDesign.design.artDesign.GetSprite(district, building);
        }

        // count up the total number of upgrades
        var upgradeEnumerable = stateManager.worldState.economy.upgrades.Where(u => (u.rank == district - 1 && u.costType == costType && u.type == UpgradeType.PROFIT_MULTIPLIER));
        // Multiplies the stat1 of every owned upgrade of this slot, truncated to int. For example,
        // owned upgrades with stat1 of 3 and 2 give 6, shown as "Profit x6". With none owned it
        // stays 1, which selects the BUILD text below.
        multiplier = 1;
        foreach (var u in upgradeEnumerable)
        {
            multiplier *= (int)u.stat1;
        }

        // upgrade level is incremented
        if (multiplier > 1)
        {
            if (upgrade != null)
            {
                buyLabelText.text = "UPGRADE x" + upgrade.stat1;
            }
            descriptionText.text = "Profit x" + multiplier;
            noBuildingBackground.SetActive(false);

            buyNew = false;
        }
        // buy and build new building
        else
        {
            buyLabelText.text = "BUILD";
            if (upgrade != null)
            {
                descriptionText.text = "Increase profits x" + upgrade.stat1;
            }
            noBuildingBackground.SetActive(true);

            buyNew = true;
        }

        if (upgrade != null)
        {
            fullUpgradeGO.SetActive(false);
            footerGO.SetActive(true);

            // Coin and science costs follow their reactive balances and redraw only when
            // affordability flips. The gem case checks only once here; the premiumSubject
            // subscription in OnCreate calls Reset to check again.
            switch (upgrade.costType)
            {
                case CurrencyType.COIN:
                    var reactCoin = stateManager.worldState.economy.reactCoin;
                    canBuyDisposable = reactCoin
                        .Select(c => c >= upgrade.cost)
                        .DistinctUntilChanged()
                        .Subscribe(ShowBuy).AddTo(gameObject);
                    costIcon.sprite = CoinImage.currentCoin;
                    costText.text = upgrade.cost.ToLongPrettyCoinString();
                    break;
                case CurrencyType.SCIENCE:
                    var reactAngels = stateManager.worldState.economy.reactAngels;
                    canBuyDisposable = reactAngels
                        .Select(c => c >= upgrade.cost)
                        .DistinctUntilChanged()
                        .Subscribe(ShowBuy).AddTo(gameObject);
                    costIcon.sprite = PrefabStore.store.scienceIcon;
                    costText.text = upgrade.cost.ToPrettyString();
                    break;
                case CurrencyType.PREMIUM:
                    ShowBuy(MainManager.stateManager.currentPlayer.premium >= upgrade.cost);
                    costIcon.sprite = PrefabStore.store.gemIcon;
                    costText.text = upgrade.cost.ToPrettyString();
                    break;
            }
        }
        else
        {
            // With no upgrade left to buy, the fully-upgraded marker replaces the cost footer.
            fullUpgradeGO.SetActive(true);
            footerGO.SetActive(false);

            // No upgrade left and none owned: the slot has nothing to show, so the card hides.
            if (multiplier == 1)
            {
                gameObject.SetActive(false);
            }
        }
    }

    void ShowBuy(bool show)
    {
        buyImage.color = show ? buyEnabledColor : buyDisabledColor;
    }

    public override void OnDestroy()
    {
        disposables.Dispose();

        if (canBuyDisposable != null)
        {
            canBuyDisposable.Dispose();
            canBuyDisposable = null;
        }

        stateManager.worldState.onPlaceShop -= HandlePlaceShop;
        stateManager.worldState.onPlaceLibrary -= HandlePlaceLibrary;
    }

    /// <summary>
    /// A tap is allowed when no upgrade remains or the owned multiplier is above 1. Otherwise it is
    /// allowed only when the matching balance covers the cost, the same test that sets the buy
    /// color in Reset.
    /// </summary>
    public override bool CanTap()
    {
        if (upgrade == null)
        {
            return true;
        }
        if (multiplier > 1)
        {
            return true;
        }
        switch (upgrade.costType)
        {
            case CurrencyType.COIN:
                return (stateManager.worldState.economy.reactCoin.Value >= upgrade.cost);
            case CurrencyType.SCIENCE:
                return (stateManager.worldState.economy.reactAngels.Value >= upgrade.cost);
            case CurrencyType.PREMIUM:
                return (MainManager.stateManager.currentPlayer.premium >= upgrade.cost);
        }
        return false;
    }

    /// <summary>
    /// Redraws only the gem slot (building 3) when a shop is placed.
    /// </summary>
    void HandlePlaceShop()
    {
        if (building == 3)
        {
            Reset();
        }
    }

    /// <summary>
    /// Redraws only the science slot (building 4) when a library is placed.
    /// </summary>
    void HandlePlaceLibrary()
    {
        if (building == 4)
        {
            Reset();
        }
    }
}
