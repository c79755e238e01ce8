/*
 * Fills a manager card for one structure and keeps it in step with that structure's reactive
 * values. OnCreate looks up the structure at index district - 1 and sets the sprite, name,
 * description and cost once. It then binds each UI element to a reactive property and gathers
 * every subscription in one CompositeDisposable, which OnDestroy disposes, so OnCreate must run
 * before OnDestroy. Two subscriptions cache whether a manager exists and whether one can be
 * bought, and CanTap reads those caches. Odd unlock levels show a notification that Update hides
 * two seconds later.
 */
using System;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;


public class AutomatorBuildingCardView : BuildingCardView {

    public Color buyEnabledColor;
    public Color buyDisabledColor;
    public GameObject noBuildingBackground;
    public TMP_Text nameText;
    public Image buildingImage;
    public GameObject loopGO;
    public TMP_Text profitPerLoopText;
    public TMP_Text durationText;
    public Slider loopProgressSlider;
    public GameObject buyGO;
    public Graphic buyImage;
    public TMP_Text descriptionText;
    public Button buyButton;
    public TMP_Text costText;
    public Image upgradeNotification;

    CompositeDisposable disposables;
    bool cacheCanBuy = false;
    bool cacheHasManager = false;
    /// <summary>
    /// Time.time at which the upgrade notification is hidden; zero means no hide is pending.
    /// </summary>
    float clearUnlockNotificationAt;

    public override void OnCreate() {
        disposables = new CompositeDisposable();

        Economy eco = stateManager.worldState.economy;
        // Structures are indexed from district minus one, so district 1 reads structure 0.
        Structure model = eco.GetStructure((district - 1));
        StructureInfo info = model.info;

        buildingImage.sprite = GameDesign.design.artDesign.GetSprite(district, building);
        nameText.text = info.managerName.ToUpper();

        model.reactHasManager.Subscribe(delegate (bool hasManager) {
            noBuildingBackground.SetActive(!hasManager);
        }).AddTo(disposables);

        model.profitPerLoop.Subscribe(delegate (BigInteger p) {
            profitPerLoopText.text = "+" + p.ToPrettyCoinString();
        }).AddTo(disposables);

        // Remaining time is in milliseconds and the text changes only when the whole second
        // changes: 5999 and 5000 both map to 5, so the second value is dropped, and 5 renders as
        // 00:00:05.
        model.remainingLoopDuration.DistinctUntilChanged(d => (int)(d / 1000f)).Subscribe(delegate (long d) {
            durationText.text = TimeSpan.FromSeconds((int)(d / 1000f)).ToString();
        }).AddTo(disposables);

        model.progressRatio.Subscribe(delegate (float r) {
            loopProgressSlider.value = r;
        }).AddTo(disposables);
        
        // This second reactHasManager subscription swaps the loop and buy sections and caches the
        // flag; it is registered before the unlock-level subscription below, which reads
        // cacheHasManager.
        model.reactHasManager.Subscribe(delegate (bool hasManager) {
            cacheHasManager = hasManager;
            loopGO.SetActive(hasManager);
            buyGO.SetActive(!hasManager);
        }).AddTo(disposables);

        model.canBuyManager.Subscribe(delegate (bool _canBuyManager) {
            buyImage.color = _canBuyManager ? buyEnabledColor : buyDisabledColor;
            cacheCanBuy = _canBuyManager;
        }).AddTo(disposables);

        
        descriptionText.text = "Automates production";
        costText.text = new BigInteger(model.info.managerCost).ToPrettyCoinString();
        buyButton.onClick.AddListener(delegate () {
            // The second argument is whether the current era rank is 0; the hex is selected only
            // when BuyManager reports success.
            if (stateManager.worldState.BuyManager(model.rank, stateManager.worldState.economy.GetEraRank() == 0)) {
                stateManager.uiState.SelectHexWithBuilding(district, building);
            }
        });

        model.reactUnlockLevel.DistinctUntilChanged().Subscribe(delegate (int level) {
            // Fires only on odd, nonzero levels and only once a manager is owned: levels 1 and 3
            // qualify, 2 does not.
            if (level != 0 && level % 2 == 1 && cacheHasManager) {
                ShowUpgradeNotification();
            }
        }).AddTo(disposables);

        // Runs after the subscriptions, so a notification raised by any immediate emission is
        // hidden at once; its pending timer then only hides it again in Update.
        upgradeNotification.gameObject.SetActive(false);
    }

    public override void Update() {
        base.Update();
        // The timer is reset after hiding, so the hide happens once per notification.
        if(clearUnlockNotificationAt != 0 && clearUnlockNotificationAt < Time.time) {
            upgradeNotification.gameObject.SetActive(false);
            clearUnlockNotificationAt = 0;
        }
    }

    public override void OnDestroy() {
        disposables.Dispose();
    }

    public override bool CanTap() {
        return cacheCanBuy || cacheHasManager;
    }

    void ShowUpgradeNotification() {

        // While the card is inactive in the hierarchy, the notification is dropped rather than
        // shown later.
        if (!gameObject.activeInHierarchy)
            return;

        upgradeNotification.gameObject.SetActive(true);
        clearUnlockNotificationAt = Time.time + 2f;
    }
}
