/*
 * Wires the science popup: close ends it, and the era button opens the era popup. Two economy
 * observables keep the science total and the bonus percentage text current until the view's
 * GameObject is destroyed.
 */
using System;
using UniRx;
using UnityEngine;


public class SciencePopupController : PopupController {
    public override void Initialize(PopupView popupView) {
        base.Initialize(popupView);

        SciencePopupView view = popupView as SciencePopupView;

        view.onClickEra += HandleClickEra;
        view.onClickClose += End;

        // AddTo ties each subscription to the view's GameObject, so it is disposed when that
        // object is destroyed.
        stateManager.worldState.economy.reactAngels.Subscribe(delegate (BigInteger v) {
            view.scienceText.text = v.ToPrettyString();
        }).AddTo(view.gameObject);

        stateManager.worldState.economy.GetScienceBonusObservable().Subscribe(delegate (BigInteger v) {
            view.bonusText.text = v.ToPrettyString()+"%";
        }).AddTo(view.gameObject);
    }

    private void HandleClickEra() {
        uiManager.popup.ShowPopup(store.eraPopup, null, true);
    }
}
