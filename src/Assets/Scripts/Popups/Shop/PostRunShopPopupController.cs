/*
 * Controller for the post-run shop popup. It fills the view with all IAPs and offers the starter
 * pack only to players who haven't bought it. Close goes to End, and buy clicks and world purchase
 * results go to a GemShopPopupHandler.
 */
using System;
using JetBrains.Annotations;
using SharedEnums;
using UnityEngine;
using Object = UnityEngine.Object;

public class PostRunShopPopupController : PopupController
{
    private PostRunShopPopupView view;
    public GemShopPopupHandler handler;

    public PostRunShopPopupController()
    {
    }
    
    public override void Initialize(PopupView popupView)
    {
        // Built with a null callback, so a successful purchase triggers no extra action from this
        // controller.
        handler = new GemShopPopupHandler(null);
        
        view = popupView as PostRunShopPopupView;
        
        var starter = IAPManager.IAPs[IAPManager.productIdStarter];
        
        view.Setup(IAPManager.IAPs.Values, currentPlayer.HasBoughtStarterPack() ? null : starter);

        view.onClose += End;
        
        view.onBuy += handler.HandleOptionClick;
        stateManager.worldState.onPurchaseSuccess += handler.HandlePurchaseSuccess;
        stateManager.worldState.onPurchaseFailure += handler.HandlePurchaseFailure;
    }

    public override void OnFinishHide()
    {
        stateManager.worldState.onPurchaseSuccess -= handler.HandlePurchaseSuccess;
        stateManager.worldState.onPurchaseFailure -= handler.HandlePurchaseFailure;
    }
}
