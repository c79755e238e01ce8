/*
 * Explains a gem purchase before it is made. Each factory method builds the reward text, stores
 * the cost, text and kind in static fields, and returns the shared popup prefab. Initialize later
 * reads those statics into the cost and reward texts and activates only the icon object of the
 * matching kind. A factory call must therefore come just before the popup is shown, because the
 * next call overwrites the statics. The close and buy buttons only raise onClose and onBuy for
 * whoever subscribed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Explains what a premium product gives before it is bought with gems: result 1 = buy, 0 = close.
public class PremiumRewardExplanationPopupView : PopupView {
    public event Action onClose;
    public event Action onBuy;

    public Button closeButton;
    public Button buyButton;
    public TMP_Text costText;
    public TMP_Text rewardText;
    public GameObject multiplierGO;
    public GameObject timewarpGO;
    public GameObject breakthroughGO;

    const int MULTIPLIER = 0;
    const int TIMEWARP = 1;
    const int BREAKTHROUGH = 2;

    // Parameters of the next popup shown (the popup container clones the prefab).
    static int gemCost;
    static string reward;
    static int rewardKind;

    public static GameObject CreateMultiplierRewardExplanation(int gemCost, int multiplier) {
        // For example, a multiplier of 3 reads "x3 coin multiplier forever".
        return Create(gemCost, "x" + multiplier + " coin multiplier forever", MULTIPLIER);
    }

    public static GameObject CreateTimewarpRewardExplanation(int gemCost, int days, BigInteger coins) {
        return Create(gemCost, "+" + coins.ToPrettyCoinString() + " coins (" + days + " days of earnings)", TIMEWARP);
    }

    public static GameObject CreateBreakthroughRewardExplanation(int gemCost, BigInteger science) {
        return Create(gemCost, "+" + science.ToPrettyString() + " science", BREAKTHROUGH);
    }

    /// <summary>
    /// All three factories end here and return the same prefab; only the statics set below tell the
    /// kinds apart.
    /// </summary>
    static GameObject Create(int gemCost, string reward, int rewardKind) {
        PremiumRewardExplanationPopupView.gemCost = gemCost;
        PremiumRewardExplanationPopupView.reward = reward;
        PremiumRewardExplanationPopupView.rewardKind = rewardKind;
        return PrefabStore.store.rewardExplanationPopup;
    }

    public override PopupController CreateController() {
        return new PremiumRewardExplanationPopupController();
    }

    public override void Initialize() {
        costText.text = gemCost.ToString();
        rewardText.text = reward;

        // For a known kind exactly one of the three icon objects is active.
        multiplierGO.SetActive(rewardKind == MULTIPLIER);
        timewarpGO.SetActive(rewardKind == TIMEWARP);
        breakthroughGO.SetActive(rewardKind == BREAKTHROUGH);

        // Listeners are added, not replaced, so a second Initialize on the same instance would
        // fire each event twice.
        closeButton.onClick.AddListener(() => {
            if (onClose != null) {
                onClose();
            }
        });

        buyButton.onClick.AddListener(() => {
            if (onBuy != null) {
                onBuy();
            }
        });
    }
}
