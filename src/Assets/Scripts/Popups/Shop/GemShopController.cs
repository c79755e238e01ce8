/*
 * Controller for the gem shop. Initialize fills the view with every IAP from IAPManager and routes
 * option clicks and world purchase results to the shared handler. OnFinishHide removes those same
 * three subscriptions before hiding the foreground popup.
 */
using System.Linq;
using SharedEnums;
using UnityEngine;

public class GemShopController : RAEObject
{
    private GemShopView view;
    private readonly GemShopPopupHandler handler;

    public GemShopController(GemShopPopupHandler handler)
    {
        this.handler = handler;
    }
    public void Initialize(GemShopView popupView)
    {
        view = popupView;
        
        var iaps = IAPManager.IAPs.Select(v => v.Value);
        view.Setup(iaps);

        view.onOptionClick += handler.HandleOptionClick;
        stateManager.worldState.onPurchaseSuccess += handler.HandlePurchaseSuccess;
        stateManager.worldState.onPurchaseFailure += handler.HandlePurchaseFailure;
    }

    /// <summary>
    /// Relies on Initialize having run first, since view is only assigned there.
    /// </summary>
    public void OnFinishHide()
    {
        view.onOptionClick -= handler.HandleOptionClick;
        stateManager.worldState.onPurchaseSuccess -= handler.HandlePurchaseSuccess;
        stateManager.worldState.onPurchaseFailure -= handler.HandlePurchaseFailure;
        uiManager.foregroundPopup.HidePopup();
    }
}
