/*
 * Post-run shop layout with a fixed set of gem slots and an optional starter pack section. Setup
 * fills both from IAP data and routes every buy button to onBuy with the product id. The close
 * button raises onClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PostRunShopPopupView : PopupView
{
    public Action onClose;
    public Action<string> onBuy;
	
    public Button closeButton;
    
    public GameObject starterGO;
    public TMP_Text starterCostText;
    public TMP_Text starterGemText;
    public TMP_Text starterMultiplierText;
    public Button starterBuyButton;

    public TMP_Text[] gemText;
    public TMP_Text[] costText;
    public Button[] buyButtons;

    public override PopupController CreateController()
    {
        return new PostRunShopPopupController();
    }

    public override void Initialize()
    {
        closeButton.onClick.AddListener(() => { onClose?.Invoke(); });
    }

    public void Setup(IEnumerable<IAPModel> iAPs, IAPModel starter)
    {
        // A null starter hides the section. A starter whose reward isn't a
        // PremiumAndMultiplierReward only logs an error and leaves the section as authored.
        if (starter != null)
        {
            if (starter.reward is PremiumAndMultiplierReward)
            {
                var multiplierReward = starter.reward as PremiumAndMultiplierReward;
                starterCostText.text = starter.costString;
                starterGemText.text = multiplierReward.gems.ToString();
                starterMultiplierText.text = "x" + multiplierReward.multiplier;
                
                starterBuyButton.onClick.AddListener(() => { onBuy?.Invoke(starter.id); });
            }
            else
            {
                Debug.LogError("[PostRunShopPopupView] Starter pack wrong.");
            }
        }
        else
        {
            starterGO.SetActive(false);
        }

        // i counts filled slots, not IAPs. With three gemText slots and products [multiplier
        // starter, A, B, C, D], the starter is skipped without using a slot, A to C fill slots 0
        // to 2, and the break drops D. costText and buyButtons need at least as many entries as
        // gemText.
        var i = 0;
        foreach (var iap in iAPs)
        {
            if (i >= gemText.Length)
            {
                break;
            }

            if (!(iap.reward is PremiumReward))
            {
                continue;
            }

            var premiumReward = iap.reward as PremiumReward;
			
            gemText[i].text = premiumReward.quantity.ToString();
            costText[i].text = iap.costString;
            buyButtons[i].onClick.AddListener(() => { onBuy?.Invoke(iap.id); });
			
            i++;
        }
    }
}
