/*
 * Shows the starter pack offer with its multiplier, gem count and price, plus a countdown to the
 * deadline that is refreshed every frame.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StarterPackView : RAEMonoBehaviour {

    public TMP_Text multiplierText;
    public TMP_Text gemText;
    public TMP_Text costText;
    public TMP_Text durationText;
    public Button buyButton;

    private long cacheEndAt;

    public void Setup(IAPModel iap, long cacheEndAt, Action onBuy) {
        // The reward is cast with `as`, so a reward of another type would be null here and the
        // next line would throw.
        PremiumAndMultiplierReward reward = (iap.reward as PremiumAndMultiplierReward);
        multiplierText.text = "x" + reward.multiplier;
        gemText.text = reward.gems.ToString();
        costText.text = iap.costString;
        this.cacheEndAt = cacheEndAt;

        buyButton.onClick.AddListener(() => {
            onBuy();
        });
    }

    void Update(){
        if (durationText != null) {
            // The remaining seconds are formatted as a TimeSpan. For example, 3725 seconds shows
            // "01:02:05". The countdown text is optional.
            durationText.text = TimeSpan.FromSeconds(cacheEndAt - seconds).ToString();
        }
    }
}
