/*
 * Binds a district card, picked by the int rank in the injected data, to the economy's reactive
 * streams for that structure. OnCreate subscribes to count, cost and coin and collects every
 * subscription in disposables, which OnDestroy ends together. CanTap returns the last
 * affordability result.
 */
using System;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;

using static UnityEngine.Debug;


public class DistrictCardView : BuildingCardView {

    public Color buyEnabledColor;
    public Color buyDisabledColor;
    public GameObject noBuildingBackground;
    public TMP_Text nameText;
    public Image buildingImage;
    public Graphic buyImage;
    public Button buyButton;
    public TMP_Text costText;

    /// <summary>
    /// Created in OnCreate, so OnDestroy assumes OnCreate has already run.
    /// </summary>
    CompositeDisposable disposables;

    bool cacheCanBuy = false;

    public override void OnCreate() {
        disposables = new CompositeDisposable();

        Economy eco = stateManager.worldState.economy;
        Structure model = eco.GetStructure(rank);
        StructureInfo info = model.info;

        buildingImage.sprite = GameDesign.design.artDesign.GetSprite(rank + 1, 0);
        nameText.text = info.districtName.ToUpper();
        
        model.reactStructureCount.Subscribe(delegate (BigInteger p) {
            noBuildingBackground.SetActive(p.IsZero);
        }).AddTo(disposables);

        // CombineLatest emits only once both cost and coin have a value, then again whenever
        // either changes; e.g. a cost of 500 with 400 coins gives false, which turns the buy image
        // to the disabled colour and makes CanTap false.
        model.cost.CombineLatest(eco.reactCoin, delegate (BigInteger _cost, BigInteger _coin) {
            return _cost <= _coin;
        }).Subscribe(delegate (bool _canBuy) {
            buyImage.color = _canBuy ? buyEnabledColor : buyDisabledColor;
            cacheCanBuy = _canBuy;
        }).AddTo(disposables);

        
        model.cost.Subscribe(delegate (BigInteger c) {
            costText.text = c.ToPrettyCoinString();
        }).AddTo(disposables);
        buyButton.onClick.AddListener(delegate () {
            stateManager.worldState.BuyStructure(rank, true, false);
        });
    }

    public override void OnDestroy() {
        disposables.Dispose();
    }

    public override bool CanTap() {
        return cacheCanBuy;
    }
}
