/*
 * Runs a popup that offers to double a run's coin earnings for gems. The main button sends the
 * player to a gem shop when premium is short, otherwise marks the double as bought and switches
 * the view to a collect state, and once doubled ends with RESULT_DOUBLE. A successful purchase
 * resets the view and launches a gem reward, and premium changes refresh the gem count after a
 * delay. The purchase handler is removed in OnFinishHide.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DoubleRunPopupController : PopupController {

    public const int RESULT_CLOSE = 0;
    public const int RESULT_DOUBLE = 1;

    /// <summary>
    /// Static, so it must be set before the popup is shown; Reset and the doubled label both read
    /// it.
    /// </summary>
    public static BigInteger coinEarning;

    private DoubleRunPopupView view;

    /// <summary>
    /// Decides whether the main button buys the double or collects it.
    /// </summary>
    private bool boughtDouble = false;

    public override void Initialize(PopupView popupView) {
        base.Initialize(popupView);
        view = popupView as DoubleRunPopupView;
        Reset();

        view.onClose += HandleCloseClick;
        view.onMainClick += HandleMainClick;

        UpdatePremiumCount();

        // Delay update premium count to give time to the flying object to reach
        stateManager.worldState.onPurchaseSuccess += HandlePurchase;
        // AddTo disposes this subscription with the view's GameObject; the event handler above has
        // no such tie and is removed in OnFinishHide.
        stateManager.worldState.premiumSubject
        .Delay(TimeSpan.FromSeconds(2.5))
        .Subscribe(_ => UpdatePremiumCount()).AddTo(view.gameObject);
    }

    public override void OnFinishHide() {
        // Remove linstener
        stateManager.worldState.onPurchaseSuccess -= HandlePurchase;
    }

    void HandleMainClick() {
        if (boughtDouble) { // if double already bought (showing profit) then main button claim the profit
            view.result = RESULT_DOUBLE;
            End();
        }
        else if (GemRequiredToDouble()) { // if player not have enough money then ask user buy gem
            if (Consts.USE_IAP || Consts.DEBUG || Consts.INTERNAL) {
				// e.g. 10 required with 3 held gives 7 gems to buy.
				var gemsRequiredToAfford = GameDesign.design.premiumForDoubling - currentPlayer.premium;
				var subTitle = string.Format("You need {0} more gems to double your run", gemsRequiredToAfford);
				SmallShopPopupController.ShowSmallShop(gemsRequiredToAfford, subTitle, "double-run-profit", true);
            }
            else {
                uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base, "Not yet available",
                "Buying gems is not yet available", "ok", onClose: null);
            }
        }
        else { // otherwise buy the double and modify the UI for showing rewards
            // The next main click takes the first branch and ends with RESULT_DOUBLE.
            boughtDouble = true;

			view.popupBottomGO.SetActive(false);
			view.popupRect.sizeDelta = new Vector2(view.popupRect.sizeDelta.x, 254f);

            view.titleText.text = "EARNINGS DOUBLED!";
            // Shows twice coinEarning, e.g. 150 becomes 300.
            view.runEarningText.text = (2 * coinEarning).ToPrettyCoinString();
            view.mainButtonText.text = "COLLECT";
            // With close hidden, the player is steered to COLLECT, which reports RESULT_DOUBLE.
            view.closeButton.gameObject.SetActive(false);
        }
    }

    void HandleCloseClick() {
        End();
    }

    void UpdatePremiumCount() {
        view.gemText.text = currentPlayer.premium.ToString();
    }

    void Reset() {
        view.Setup(coinEarning, GemRequiredToDouble());
    }

    bool GemRequiredToDouble() {
        // True when premium is below premiumForDoubling; equal counts as enough.
        return currentPlayer.premium < GameDesign.design.premiumForDoubling;
    }

    void HandlePurchase(IAPModel iap) {
        // Reset re-runs Setup with the new premium, so the view reflects whether doubling is now
        // affordable.
        Reset();
        // Launch flying object
        if (iap.reward is PremiumReward) {
            ResourceRewardPopupView.CreateGemReward(view.gemText.rectTransform, (iap.reward as PremiumReward).quantity);
        }
    }

}
