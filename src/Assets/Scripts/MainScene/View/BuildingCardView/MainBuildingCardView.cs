/*
 * Fills the main card for one structure: count, worker icon, upgrade progress, hire label and
 * cost, all bound to reactive values in OnCreate and released together in OnDestroy. Buying
 * happens only on hold, and only when the cached affordability flag is true. A tap only pushes
 * into clickSubject. Taps are batched in two-second windows, and five or more in one window show a
 * hold-to-buy hint. Even, nonzero unlock levels show a notification that Update hides two seconds
 * later.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;


public class MainBuildingCardView : BuildingCardView {

    public Color buyEnabledColor;
    public Color buyDisabledColor;
    public Color buildingTextColor;
    public Color noBuildingTextColor;
    public Graphic backgroundImage;

    public TMP_Text nameText;
    public Image workerIcon;
    public TMP_Text quantityText;
    public Slider upgradeProgressSlider;

    // hire
    public Graphic hireButtonGraphic;
    public HoldButton hireButton;
    public TMP_Text hireText;
    public TMP_Text costText;

    public Image upgradeNotification;
    public GameObject holdToBuyIndication;

    CompositeDisposable disposables;

    bool cacheCanBuy = false;
    float clearUnlockNotificationAt;

    /// <summary>
    /// Each tap pushes true here, and the buffer at the end of OnCreate counts these values.
    /// </summary>
    Subject<bool> clickSubject = new Subject<bool>();

    public override void OnCreate() {
        disposables = new CompositeDisposable();

        Economy eco = stateManager.worldState.economy;
        Structure model = eco.GetStructure((district - 1));
        StructureInfo info = model.info;

        nameText.text = info.name.ToUpper();

        model.reactStructureCount.Subscribe(delegate (BigInteger p) {
            // The background is gray while no structure is owned and white once the count is above
            // zero.
            if (p.IsZero) {
                backgroundImage.color = Color.gray;
            }
            else {
                backgroundImage.color = Color.white;
            }
        }).AddTo(disposables);

        workerIcon.sprite = GameDesign.design.artDesign.GetWorkerSprite(eco.GetEraRank(), district - 1);
        model.reactStructureCount.Subscribe(delegate (BigInteger c) {
            quantityText.text = c.ToPrettyString();
        }).AddTo(disposables);

        model.upgradeProgress.Subscribe(delegate (float v) {
            upgradeProgressSlider.value = v;
        }).AddTo(disposables);

        eco.buyMultiplier.Subscribe(delegate (int c) {
            string wn = model.info.workerName.ToUpper();
            // A 10-letter worker name keeps its first 8 letters and gains a trailing dot.
            if (wn.Length > 8) { // 8 letters max
                wn = wn.Substring(0, 8) + ".";
            }

            if (c == 1) {
                hireText.text = "HIRE " + wn;
            }
            else {
                // Plural form: a multiplier of 10 gives "HIRE x10 " plus the name plus "S".
                hireText.text = "HIRE x" + c + " " + wn + "S";
            }
        }).AddTo(disposables);

        model.cost.Subscribe(delegate (BigInteger c) {
            costText.text = c.ToPrettyCoinString();
        }).AddTo(disposables);

        // figure out if player can buy
        model.cost.CombineLatest(eco.reactCoin, delegate (BigInteger _cost, BigInteger _coin) {
            return _cost <= _coin;
        }).Subscribe(delegate (bool _canBuy) {
            hireButtonGraphic.color = _canBuy ? buyEnabledColor : buyDisabledColor;
            cacheCanBuy = _canBuy;
        }).AddTo(disposables);

        hireButton.onHold = delegate () {
            // Uses the cached flag, so a hold while unaffordable attempts no purchase.
            if (cacheCanBuy) {
                stateManager.worldState.BuyStructure(model.rank, false, true);
            }
        };

        hireButton.onTap = delegate () {
            clickSubject.OnNext(true);
        };

        model.reactUnlockLevel.DistinctUntilChanged().Subscribe(delegate (int level) {
            // Even, nonzero levels (2, 4, 6) trigger here, the opposite parity to the manager
            // card.
            if (level != 0 && level % 2 == 0) {
                ShowUpgradeNotification();
            }
        }).AddTo(disposables);

        upgradeNotification.gameObject.SetActive(false);

        // The buffer emits a list of taps every two seconds, and only lists of five or more pass:
        // 5 taps in one window show the hint, 4 do not.
        IObservable<IList<bool>> clickObs = clickSubject.Buffer(TimeSpan.FromSeconds(2)).Where(xs => xs.Count >= 5);
        holdToBuyIndication.SetActive(false);
        // The show flag that ReactiveUtility.Stay emits from the filtered tap bursts drives the
        // hint's visibility.
        ReactiveUtility.Stay(clickObs, 3, false).Subscribe(delegate (bool show) {
            holdToBuyIndication.SetActive(show);
        }).AddTo(disposables);
    }

    public override void Update() {
        base.Update();
        if (clearUnlockNotificationAt != 0 && clearUnlockNotificationAt < Time.time) {
            upgradeNotification.gameObject.SetActive(false);
            clearUnlockNotificationAt = 0;
        }
    }

    public override void OnDestroy() {
        disposables.Dispose();
    }

    public override bool CanTap() {
        return true;
    }

    void ShowUpgradeNotification() {

        if (!gameObject.activeInHierarchy)
            return;

        upgradeNotification.gameObject.SetActive(true);
        clearUnlockNotificationAt = Time.time + 2f;
    }
}
