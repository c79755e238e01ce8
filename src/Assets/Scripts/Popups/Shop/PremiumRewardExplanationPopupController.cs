/*
 * Ends the explanation popup with view.result set to 0 on close or 1 on buy. The result is written
 * before End, so it is already in place when the popup ends.
 */
using UnityEngine;

public class PremiumRewardExplanationPopupController : PopupController
{
    private PremiumRewardExplanationPopupView view;

    public PremiumRewardExplanationPopupController()
    {
    }

    public override void Initialize(PopupView popupView)
    {
        view = popupView as PremiumRewardExplanationPopupView;
        
        view.onClose += HandleClose;
        view.onBuy += HandleBuy;
    }

    private void HandleClose()
    {
        view.result = 0;
        End();
    }

    private void HandleBuy()
    {
        view.result = 1;
        End();
    }
}
