/*
 * Runs the store popup, which has a gem tab and a premium-product tab. The static Show methods
 * store the tab to open and an analytics source in static fields, then show the shared shop
 * prefab. Initialize reads those fields, so a Show call has to come first. It also wires view
 * events, binds the currency and multiplier labels to reactive state for the view's lifetime, and
 * opens the chosen tab. Gem purchases come back through a GemShopPopupHandler into
 * OnPurchaseAccepted, which plays reward animations. Premium products are paid in gems after a
 * confirmation popup. OnFinishHide closes the foreground layer and reports time spent in the
 * store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Serverless;
using SharedEnums;
using UniRx;
using UnityEngine;

public class PremiumShopPopupController : PopupController
{
    /// <summary>
    /// Static, so they are shared by every instance: the Show methods write them and Initialize
    /// reads them. A second Show call before Initialize runs overwrites the first call's values.
    /// </summary>
    private static bool openToGemShop;
    private static string source;
    private PremiumShopPopupView view;
    private GemShopController gemShopController;
    private GemShopPopupHandler handler;
    /// <summary>
    /// Holds the value of seconds captured at the end of Initialize. OnFinishHide subtracts it to
    /// report Time_In_Store.
    /// </summary>
    private float openDate;

    public PremiumShopPopupController()
    {
    }

    /// <summary>
    /// Opens the store on the gem tab. With foregroundPopup set, the popup goes on the foreground
    /// layer instead of the default one. onClose runs when the popup's end event fires, and the
    /// event's two arguments are ignored.
    /// </summary>
    public static void ShowGemShop(string source, bool foregroundPopup = false, Action onClose = null)
    {
        openToGemShop = true;
        PremiumShopPopupController.source = source;
        var popup = foregroundPopup ? MainManager.uiManager.foregroundPopup : MainManager.uiManager.popup;
        popup.ShowPopup(PrefabStore.store.shopPopup, new PopupEndEvent((_, __) =>
        {
            onClose?.Invoke();
        }), true);
    }

    /// <summary>
    /// Same as ShowGemShop, except that it selects the premium-product tab.
    /// </summary>
    public static void ShowPremiumShop(string source, bool foregroundPopup = false, Action onClose = null)
    {
        openToGemShop = false;
        PremiumShopPopupController.source = source;
        var popup = foregroundPopup ? MainManager.uiManager.foregroundPopup : MainManager.uiManager.popup;
        popup.ShowPopup(PrefabStore.store.shopPopup, new PopupEndEvent((_, __) =>
        {
            onClose?.Invoke();
        }), true);
    }

    public override void Initialize(PopupView popupView)
    {
        Analytics.Track("Open_Store", new Dictionary<string, object>()
        {
            {"source", source}
        });
        
        // Runs before view.Setup receives IAPManager.premiumProducts. Moving it later would hand
        // Setup the costs from before the recalculation.
        iapManager.RecalculatePremiumProductCosts();

        view = popupView as PremiumShopPopupView;
        // OnPurchaseAccepted is passed in as the callback. The same handler serves
        // GemShopController and the view's option clicks, so both purchase paths end in the same
        // reward animation.
        handler = new GemShopPopupHandler(OnPurchaseAccepted);

        var iaps = IAPManager.IAPs.Select(v => v.Value);
        // The third argument adds 86400, the number of seconds in a day, to the player's creation
        // date. For example, a creationDate of 1000 gives 87400.
        view.Setup(IAPManager.premiumProducts.Values, iaps, currentPlayer.creationDate + 86400);

        gemShopController = new GemShopController(handler);
        gemShopController.Initialize(view.gemShopView);

        view.onCloseClick += End;
        view.onGemTabButtonClick += HandleGemShopClick;
        view.onPremiumTabButtonClick += HandlePremiumShopClick;
        
        view.onPremiumProductClick += HandlePremiumProductClick;

        view.onOptionClick += handler.HandleOptionClick;

        // Gem updates reach the label 2.5 seconds late, the same gap the reward animations wait
        // between steps. AddTo disposes each subscription when the view's GameObject is destroyed.
        stateManager.worldState.premiumSubject
            .Delay(TimeSpan.FromSeconds(2.5))
            .Subscribe(p =>
        {
            view.premiumGemText.text = p.ToString();
        })
            .AddTo(view.gameObject);

        // The delayed stream would leave the label empty at first, so the current gem count is
        // written directly.
        view.premiumGemText.text = currentPlayer.premium.ToString();

        stateManager.worldState.economy.reactPermanentMultiplier
            .Subscribe(m =>
        {
            view.premiumMultiplierText.text = "x" + m;
        })
            .AddTo(view.gameObject);
        
        
        stateManager.worldState.economy.reactCoin.Subscribe(v =>
        {
            view.coinText.text = v.ToPrettyCoinString();
        })
            .AddTo(view.gameObject);
        
        
        stateManager.worldState.economy.reactAngels.Subscribe(v =>
        {
            view.scienceText.text = v.ToPrettyString();
        })
            .AddTo(view.gameObject);

        // Reads the static flag set by whichever Show method ran last.
        if (openToGemShop)
        {
            view.ShowGemShop();
        }
        else
        {
            view.ShowPremiumShop();
        }

        // Records when the store opened; OnFinishHide uses it to compute Time_In_Store.
        openDate = seconds;
    }

    /// <summary>
    /// Hides the foreground layer as well, which is where this controller opens its confirmation,
    /// explanation and result popups.
    /// </summary>
    public override void OnFinishHide()
    {
        uiManager.foregroundPopup.HidePopup();

        gemShopController.OnFinishHide();
        
        Analytics.Track("Close_Store", new Dictionary<string, object>()
        {
            {"Time_In_Store", seconds - openDate}
        });
    }

    private void HandleGemShopClick()
    {
        view.ShowGemShop();
    }

    private void HandlePremiumShopClick()
    {
        view.ShowPremiumShop();
    }

    /// <summary>
    /// Picks the animation from the reward type. PremiumAndMultiplierReward is tested before
    /// PremiumReward, so if one type derived from the other, the more specific branch would win.
    /// Any other reward only gets a generic success popup.
    /// </summary>
    private void OnPurchaseAccepted(IAPModel iap)
    {
        if (iap.reward is PremiumAndMultiplierReward)
        {
            view.StartCoroutine(OnPurchaseStarterPackAnimation(iap));
        }
        else if (iap.reward is PremiumReward)
        {
            view.StartCoroutine(OnPurchasePremiumAnimation(iap));
        }
        else
        {
            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base,
                "Purchase success", "Spend it wisely", "Will do",
                null, true);
        }
    }

    /// <summary>
    /// Plays the starter-pack sequence: hide the pack, wait 0.4 s, show gems, wait 2.5 s, show the
    /// multiplier, wait 2.5 s, show estimated coins, then hide the coin indicator 3 s later. That
    /// is 8.4 s in all.
    /// </summary>
    private IEnumerator OnPurchaseStarterPackAnimation(IAPModel iap)
    {
        view.HideStarterPack();
        
        yield return new WaitForSeconds(0.4f);
        
        ResourceRewardPopupView.CreateGemReward(view.premiumGemText.rectTransform,
            ((PremiumAndMultiplierReward) iap.reward).gems);
        
        yield return new WaitForSeconds(2.5f);
        
        ResourceRewardPopupView.CreateMultiplierReward(view.premiumMultiplierText.rectTransform,
            ((PremiumAndMultiplierReward) iap.reward).multiplier);

        yield return new WaitForSeconds(2.5f);
        
        view.coinIndicator.SetActive(true);
        // Converts days to milliseconds using long factors, so 3 days becomes 3 × 24 × 3600 × 1000
        // = 259,200,000 ms passed to EstimateEarning.
        ResourceRewardPopupView.CreateCoinReward(view.coinText.rectTransform,
            stateManager.worldState.economy.EstimateEarning(((PremiumAndMultiplierReward) iap.reward).days * 24L * 3600L * 1000L));
        
        yield return new WaitForSeconds(3f);

        view.coinIndicator.SetActive(false);
    }

    private IEnumerator OnPurchasePremiumAnimation(IAPModel iap)
    {
        yield return new WaitForSeconds(0.2f);
        
        ResourceRewardPopupView.CreateGemReward(view.premiumGemText.rectTransform, 
            ((PremiumReward) iap.reward).quantity);
    }

    /// <summary>
    /// If the player can't afford the product, offers to switch to the gem tab and returns without
    /// buying. Otherwise it shows an explanation popup for known reward types, or a two-step
    /// confirm dialog for the rest.
    /// </summary>
    private void HandlePremiumProductClick(string id)
    {
        var product = IAPManager.premiumProducts[id];
        if (product.actualGemCost > stateManager.currentPlayer.premium)
        {
            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base,
                "Insufficient gems", "You do not have enough gems, do you wish to buy some now?", "no", "yes",
                () => {}, () =>
                {
                    view.ShowGemShop();
                },
                null, true
            );

            return;
        }

        // Stays null for reward types without an explanation view, which then take the generic
        // confirm path at the end.
        GameObject popup = null;
        if (product.reward is PermanentMultiplierReward)
        {
            popup = PremiumRewardExplanationPopupView.CreateMultiplierRewardExplanation(product.actualGemCost,
                (product.reward as PermanentMultiplierReward).multiplier);
        }
        else if (product.reward is TimewarpReward)
        {
            var days = ((TimewarpReward) product.reward).multiplier;
            // Estimates coin earnings over the warp, for example 2 days × 24 × 3600 × 1000 =
            // 172,800,000 ms.
            popup = PremiumRewardExplanationPopupView.CreateTimewarpRewardExplanation(product.actualGemCost,
                days, stateManager.worldState.economy.EstimateEarning(days * 24 * 3600 * 1000L));
        }
        else if (product.reward is ClaimAngelReward)
        {
            popup = PremiumRewardExplanationPopupView.CreateBreakthroughRewardExplanation(product.actualGemCost, stateManager.worldState.economy.extraAngels.Value);
        }

        if (popup != null)
        {
            uiManager.foregroundPopup.ShowPopup(popup, new PopupEndEvent((v, res) =>
            {
                // Only a result of 1 counts as acceptance. Any other result closes without
                // spending gems.
                if (res == 1)
                {
                    if (product.reward is PermanentMultiplierReward)
                    {
                        // The animation plays first, and BuyPremiumProduct runs 2.8 s after
                        // acceptance (0.3 + 2.5). Prices are then reset because buying can change
                        // them.
                        DoAfterDelay(0.3f, () =>
                        {
                            ResourceRewardPopupView.CreateMultiplierReward(view.premiumMultiplierText.rectTransform,
                                (product.reward as PermanentMultiplierReward).multiplier);
                            DoAfterDelay(2.5f, () =>
                            {
                                iapManager.BuyPremiumProduct(id);
                                view.ResetPremiumProductPrices();
                            });
                        });
                    }
                    else if (product.reward is TimewarpReward)
                    {
                        var days = ((TimewarpReward) product.reward).multiplier;

                        // The coin indicator stays on from acceptance until 1 s after the
                        // purchase, so about 3.8 s in total.
                        view.coinIndicator.SetActive(true);
                        
                        DoAfterDelay(0.3f, () =>
                        {
                            ResourceRewardPopupView.CreateCoinReward(view.coinText.rectTransform,
                                stateManager.worldState.economy.EstimateEarning(days * 24 * 3600 * 1000L));
                            DoAfterDelay(2.5f, () =>
                            {
                                iapManager.BuyPremiumProduct(id);
                                DoAfterDelay(1, () =>
                                {
                                    view.coinIndicator.SetActive(false);
                                });
                            });
                        });
                    }
                    else if (product.reward is ClaimAngelReward)
                    {
                        // The reward shown is extraAngels read when the animation starts, which
                        // may differ from the value in the explanation popup.
                        view.scienceIndicator.SetActive(true);
                        
                        DoAfterDelay(0.3f, () =>
                        {
                            ResourceRewardPopupView.CreateScienceReward(view.scienceText.rectTransform,
                                stateManager.worldState.economy.extraAngels.Value);
                            DoAfterDelay(2.5f, () =>
                            {
                                iapManager.BuyPremiumProduct(id);
                                DoAfterDelay(1, () =>
                                {
                                    view.scienceIndicator.SetActive(false);
                                });
                            });
                        });
                    }
                    else
                    {
                        DoAfterDelay(0.1f, () =>
                        {
                            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base,
                                product.name, product.GetResult(stateManager.worldState), "ok",
                                () =>
                                {
                                    iapManager.BuyPremiumProduct(id);
                                },
                                true);
                        });
                    }
                }
            }), true);
        }
        else
        {
            // For products without an explanation popup, the purchase happens only after "yes,
            // please!" and then "ok" on the result dialog. Choosing "no" does nothing.
            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base,
                product.name, "Do you wish to purchase this item for " + product.actualGemCost + " gems?", "no", "yes, please!",
                () => {}, () =>
                {
                    uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base,
                        product.name, product.GetResult(stateManager.worldState), "ok",
                        () =>
                        {
                            iapManager.BuyPremiumProduct(id);
                        },
                        true);
                },
                null, true
            );
        }
    }
}
