/*
 * Fills one gem-pack card with an optional banner, the gem amount and the price. The card only
 * handles IAPs with a PremiumReward; any other reward logs an error and leaves the card unfilled.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SmallIAPView : MonoBehaviour {
    public GameObject banner;
    public TMP_Text bannerText;
    public Image productImage;
    public TMP_Text gemGainedText;
    public Button buyButton;
    public TMP_Text costText;

    public void Setup(IAPModel iAP, String bannerText, Action onBuy) {
        if (!(iAP.reward is PremiumReward)) {
            Debug.LogError("Don't handle non gem IAP");
            return;
        }

        // The banner is shown only for non-empty text, so null hides it.
        banner.SetActive(!String.IsNullOrEmpty(bannerText));
        this.bannerText.text = bannerText;
        PremiumReward reward = (iAP.reward as PremiumReward);
        gemGainedText.text = reward.quantity.ToString();
        costText.text = iAP.costString;
        
        // A listener is added on every call, so calling Setup twice would fire onBuy twice per
        // click.
        buyButton.onClick.AddListener(() => {
            onBuy();
        }); 
    }
}
