/*
 * Shared purchase logic for shop popups. An option click starts an IAP purchase behind a spinner
 * when any of the three build flags allows it. The outcome reaches HandlePurchaseSuccess or
 * HandlePurchaseFailure once a controller subscribes them to world state events.
 */
using System;

public class GemShopPopupHandler : RAEObject
{
    public Action<IAPModel> onPurchaseAccepted;

    public GemShopPopupHandler(Action<IAPModel> onPurchaseAccepted)
    {
        this.onPurchaseAccepted = onPurchaseAccepted;
    }
    
    public void HandleOptionClick(string id)
    {
        var iap = IAPManager.IAPs[id];
        if (Consts.USE_IAP || Consts.DEBUG || Consts.INTERNAL)
        {
            uiManager.foregroundPopup.ShowPopup(store.spinnerPopup, null, true);
            iapManager.BuyIAP(id);
        }
        else
        {
            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base,
                "Not available", "Buying gems is not currently available", "ok",
                null, true);
        }
    }

    /// <summary>
    /// Forwards to the callback given at construction, so a null callback makes success do nothing
    /// here.
    /// </summary>
    public void HandlePurchaseSuccess(IAPModel iap)
    {
        onPurchaseAccepted?.Invoke(iap);
    }

    public void HandlePurchaseFailure(string error)
    {
        // Debug builds show the raw error text, while other builds show only a fixed message.
        if (Consts.DEBUG)
        {
            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Error,
                "Purchase failed", error + "\n\n Try again later", "ok",
                null, true);
        }
        else
        {
            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Error,
                "Error", "Purchase failed", "ok",
                null, true);
        }
    }
}
