/*
 * Controls the buy-heart popup. It binds the view's buy and wait events and gives the view the gem
 * count, the heart cost and the remaining cooldown. It closes the popup after the purchase
 * animation, on wait, or once the cooldown reads -1 or less.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyHeartPopupController : PopupController, BuyHeartPopupDelegate {

    private BuyHeartPopupView view;

    public override void Initialize(PopupView popupView) {
        base.Initialize(popupView);
        view = popupView as BuyHeartPopupView;
        view.Setup(this);
        view.onClickBuy += HandleClickBuy;
        view.onClickWait += HandleClickWait;

    }

    void HandleClickBuy() {
        // With too few premium gems, the gem shop opens instead and this popup stays open.
        if (stateManager.worldState.CanBuyHeartWithPremium()) {

            // The purchase is applied only after the fill animation finishes, and then the popup
            // closes.
            view.ShowFillAnimation(delegate() {
                stateManager.worldState.BuyHeartWithPremium();
                End();
            });
        }
        else {
            PremiumShopPopupController.ShowGemShop("insufficient-gems-to-buy-hearts", false, null);
        }
    }

    void HandleClickWait() {
        End();
    }

	int BuyHeartPopupDelegate.GetGem() {
		return currentPlayer.premium;
	}

    int BuyHeartPopupDelegate.GetHeartGemCost() {
        return GameDesign.design.premiumPerHeart;
    }

    /// <summary>
    /// The view polls this every frame from Update, so a cooldown of -1 or below requests End from
    /// inside that poll.
    /// </summary>
    long BuyHeartPopupDelegate.GetRemainingHeartCooldown() {
        long cooldown = currentPlayer.RemainingHeartCooldown();
        if (cooldown <= -1) {
            End();
        }
        return cooldown;
    }
}
