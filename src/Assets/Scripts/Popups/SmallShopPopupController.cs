/*
 * Runs the small gem shop. ShowSmallShop stores its arguments in static fields, and the popup's
 * controller later reads them in Initialize. Because of this, a second call overwrites the first
 * call's values. Initialize offers the three cheapest packs that cover the requirement and
 * subscribes a purchase handler to the world state's purchase events. OnFinishHide removes those
 * subscriptions. A successful gem purchase plays a short delayed reward badge.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class SmallShopPopupController : PopupController {
    private SmallShopPopupView view;
    GemShopPopupHandler handler;

    // Parameters.
    static int requiredGems;
    static string message;
    static string source;
    static bool foregroundPopup;

    public static void ShowSmallShop(int requiredGems, string message, string source, bool foregroundPopup = false) {
        SmallShopPopupController.requiredGems = requiredGems;
        SmallShopPopupController.message = message;
        SmallShopPopupController.source = source;
        SmallShopPopupController.foregroundPopup = foregroundPopup;

        // The flag chooses the foreground popup layer or the normal one. The flag is also kept so
        // that going to the full shop uses the same layer.
        var p = foregroundPopup ? MainManager.uiManager.foregroundPopup : MainManager.uiManager.popup;
        p.ShowPopup(PrefabStore.store.smallShopPopup); 
    }

    public override void Initialize(PopupView popupView) {
        this.view = (popupView as SmallShopPopupView);

        // A pack qualifies when its quantity is at least `requiredGems`. Packs are sorted by cost,
        // cheapest first, and at most three are taken. For example, with 100 required and packs of
        // 80, 120, 500, 1200 and 2500 gems priced in that order, the packs shown are 120, 500 and
        // 1200.
        var iaps = (from i in IAPManager.IAPs.Values
                    where i.reward is PremiumReward && !((i.reward as PremiumReward).quantity < requiredGems)
                    orderby i.cost
                    select i).Take(3);
        view.Setup(iaps, message);
        view.onBuyIAP += HandleBuyIAP;
        view.onCloseClick += End;
        view.onGotoShopClick += HandleGotoShop;

        handler = new GemShopPopupHandler(HandlePurchase);
        stateManager.worldState.onPurchaseSuccess += handler.HandlePurchaseSuccess;
        stateManager.worldState.onPurchaseFailure += handler.HandlePurchaseFailure;
    }

    /// <summary>
    /// The purchase handlers are removed here, pairing the subscriptions made in Initialize.
    /// </summary>
    public override void OnFinishHide() {
        stateManager.worldState.onPurchaseSuccess -= handler.HandlePurchaseSuccess;
        stateManager.worldState.onPurchaseFailure -= handler.HandlePurchaseFailure;

        uiManager.foregroundPopup.HidePopup();
    }

    void HandleBuyIAP(String IAPid) {
        handler.HandleOptionClick(IAPid);
    }

    void HandleGotoShop() {
        PremiumShopPopupController.ShowGemShop(source, foregroundPopup);
    }

    /// <summary>
    /// Only purchases with a PremiumReward play the animation. Other purchases are ignored here.
    /// </summary>
    void HandlePurchase(IAPModel iap) {
        if (iap.reward is PremiumReward) {
            // The coroutine runs on the view, so it is tied to the view's GameObject lifetime.
            view.StartCoroutine(OnPurchasePremiumAnimation(iap));
        }
        return;
    }

    private IEnumerator OnPurchasePremiumAnimation(IAPModel iap) {
        yield return new WaitForSeconds(.2f);
        // After 0.2 seconds, a gem badge flies toward the UI root's RectTransform.
        ResourceRewardPopupView.CreateGemReward(uiManager.uiGO.GetComponent<RectTransform>(), (iap.reward as PremiumReward).quantity);
    }
}
