/*
 * Drives the premium shop popup, which has two tabs (premium items and gems), a two-column grid of
 * premium products cloned from a template, and a starter-pack offer that can switch to a lesser
 * variant once its deadline passes. Initialize wires the tab switch and close button to the public
 * events. Setup must follow it to build the product views and choose the starter-pack state.
 * Update then compares the inherited `seconds` with the stored deadline, so an open popup swaps to
 * the lesser pack when time runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class PremiumShopPopupView : PopupView {
    public event Action onCloseClick;
    public event Action onPremiumTabButtonClick;
    public event Action onGemTabButtonClick;
    public event Action<String> onPremiumProductClick;
    public event Action<String> onOptionClick;

    // Components.
    public Button closeButton;
    public TMP_Text premiumGemText;
    public TMP_Text premiumMultiplierText;
    public GameObject coinIndicator;
    public GameObject scienceIndicator;

    public TMP_Text coinText;
    public TMP_Text scienceText;
    public SwitchButton tabButtons;
    public GameObject premiumTab;
    public GameObject gemTab;
    public GemShopView gemShopView;
    public RectTransform premiumScrollContent;
    public RectTransform premiumContainer;
    public StarterPackView starterPackView;
    public StarterPackView lesserStarterPackView;
    public GameObject columnGO1;
    public GameObject columnGO2;
    public GameObject premiumProductTemplate;

    /// <summary>
    /// Once `seconds` passes the deadline, this swaps to the lesser pack view. It then scales the
    /// deadline by 10000, so that for a positive deadline the check does not fire again.
    /// </summary>
    void Update() {
        if (seconds > starterPackEndAt) {
            starterPackView.gameObject.SetActive(false);
            lesserStarterPackView.gameObject.SetActive(true);
            starterPackEndAt *= 10000;
        }
    }

    // Private variables.
    List<PremiumProductView> premiumProductViews;
    /// <summary>
    /// First IAP whose reward is a PremiumAndMultiplierReward, or null when there is none.
    /// </summary>
    IAPModel starterPack;
    long starterPackEndAt;

    public override PopupController CreateController() {
        return new PremiumShopPopupController();
    }

    public override void Initialize() {
        tabButtons.Initialize();
        // Each tab handler raises its event before moving the switch visual, so listeners see the
        // click first.
        tabButtons.onLeft += () => {
            if (onPremiumTabButtonClick != null) {
                onPremiumTabButtonClick();
            }
            tabButtons.SwitchToLeft();
        };

        tabButtons.onRight += () => {
            if (onGemTabButtonClick != null) {
                onGemTabButtonClick();
            }
            tabButtons.SwitchToRight();
        };

        closeButton.onClick.AddListener(() => {
            if (onCloseClick != null) {
                onCloseClick();
            }
        });

        // Both indicators are optional, and the null checks let a prefab leave them unassigned.
        if (coinIndicator != null) {
            coinIndicator.SetActive(false);
        }

        if (scienceIndicator != null) {
            scienceIndicator.SetActive(false);
        }
    }

    public void Setup(IEnumerable<PremiumProductModel> premiumProducts, IEnumerable<IAPModel> iaps, long starterPackEndAt) {
        // Setup.
        var i = 0;
        premiumProductViews = new List<PremiumProductView>();
        // Products alternate between the two columns by index. With five products, indices 0, 2
        // and 4 go to the first column and 1 and 3 go to the second.
        foreach (PremiumProductModel p in premiumProducts) {
            var pGO = Instantiate(premiumProductTemplate);
            if (i % 2 == 0) {
                pGO.transform.SetParent(columnGO1.transform, false);
            } else {
                pGO.transform.SetParent(columnGO2.transform, false);
            }

            var _product = p;
            var pView = pGO.GetComponent<PremiumProductView>();
            pView.Setup(p, _product.name, _product.GetDescription(stateManager.worldState), () => {
                if (onPremiumProductClick != null) {
                    onPremiumProductClick(_product.id);
                }
            });

            i += 1;
            premiumProductViews.Add(pView);
        }

        this.starterPackEndAt = starterPackEndAt;
        starterPack = iaps.FirstOrDefault((iap) => {
            return (iap.reward is PremiumAndMultiplierReward);
        });

        // If there is no pack or it was already bought, the section is hidden and the deadline is
        // inflated so Update never swaps. If the deadline has passed, the lesser view is shown.
        // Otherwise the full view with its countdown is shown.
        if (currentPlayer.HasBoughtStarterPack() || starterPack == null) {
            HideStarterPack();
            this.starterPackEndAt *= 10000;
        }
        else if (seconds > starterPackEndAt) {
            starterPackView.gameObject.SetActive(false);
            lesserStarterPackView.gameObject.SetActive(true);
            lesserStarterPackView.Setup(starterPack, starterPackEndAt, () => {
                if (onOptionClick != null) {
                    onOptionClick(starterPack.id);
                }
            });
        }
        else {
            starterPackView.gameObject.SetActive(true);
            lesserStarterPackView.gameObject.SetActive(false);
            starterPackView.Setup(starterPack, starterPackEndAt, () => {
                if (onOptionClick != null) {
                    onOptionClick(starterPack.id);
                }
            });
        }

        // The template is hidden only after all clones are made, so the clones made in this call
        // copy its active state.
        premiumProductTemplate.gameObject.SetActive(false);
    }

    public void HideStarterPack() {
        // Each call also shrinks the scroll content by another 250 units, so calling it more than
        // once keeps shrinking it.
        premiumContainer.anchoredPosition = new Vector2(0, -24);
        premiumScrollContent.sizeDelta = new Vector2(
            premiumScrollContent.sizeDelta.x,
            premiumScrollContent.sizeDelta.y - 250f);
        starterPackView.gameObject.SetActive(false);
        lesserStarterPackView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Setup must run first, because before it the view list is null.
    /// </summary>
    public void ResetPremiumProductPrices() {
        foreach (PremiumProductView ppv in premiumProductViews) {
            ppv.ResetPrice();
        }
    }

    public void ShowGemShop() {
        this.premiumTab.SetActive(false);
        this.gemTab.SetActive(true);
    }

    public void ShowPremiumShop() {
        this.premiumTab.SetActive(true);
        this.gemTab.SetActive(false);
    }
}
