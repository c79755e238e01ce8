/*
 * Shows how many coins were gained while away and animates progress toward a required amount.
 * ShowCoinSinceAwayPopup stores the amounts in static fields before opening the popup from its
 * prefab. Initialize reads them to set the text and two sliders: oldSlider stays at the earlier
 * ratio and newSlider animates to the ratio after the gain. Update mirrors the animator onto
 * newSlider and, once it is full and the era rank is above zero, swaps the close button for the
 * era button.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using Facebook.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class CoinSinceAwayPopup : PopupView {

    // static fields used to pass in values from popup invokation
    public static BigInteger oldCoinAmount;
    /// <summary>
    /// Static, so each call overwrites the previous values and they stay set between showings.
    /// </summary>
    public static BigInteger requiredCoinAmount;
    public static BigInteger gainedCoinAmount;

    public const int CLOSE_RESULT = 0;
    public const int ERA_RESULT = 1;

    public TMP_Text progressText;
    public TMP_Text descriptionText;

    public Button closeButton;
    public Button headerCloseButton;
    public Button eraButton;
    public GameObject eraButtonGO;
    public GameObject closeButtonGO;

    public Slider oldSlider;
    public Slider newSlider;

    ValueAnimator progressAnimator;

    public static void ShowCoinSinceAwayPopup(BigInteger old, BigInteger required, BigInteger gained, Action<int> onDone) {
        oldCoinAmount = old;
        requiredCoinAmount = required;
        gainedCoinAmount = gained;

        MainManager.uiManager.popup.ShowPopup(PrefabStore.store.coinSinceAwayPopup, delegate (PopupView v, int res) {
            onDone(res);
        }, true);
    }

    public override PopupController CreateController() {
        return new CoinSinceAwayPopupController();
    }
    public override void Initialize() {

        if (oldCoinAmount == null || requiredCoinAmount == null || gainedCoinAmount == null) {
            Debug.LogError($"coin amounts can't be null: {oldCoinAmount}, {requiredCoinAmount}, {gainedCoinAmount}");
            return;
        }

        progressAnimator = ValueAnimator.Create(gameObject, 0);

        // set info coin texts
        string coinText = "Coins your empire generated\nwhile you were away:\n<b> {0} </b>";
        descriptionText.text =  string.Format(coinText, gainedCoinAmount.ToPrettyCoinString());
        
        // get percentages
        float startRatio = GetRatioAndClampTo01(oldCoinAmount, requiredCoinAmount);
        // With 400 old, 300 gained and 1000 required, startRatio is 0.4 and newRatio is 0.7.
        float newRatio = GetRatioAndClampTo01(oldCoinAmount + gainedCoinAmount, requiredCoinAmount);

        // set sliders
        oldSlider.value = startRatio;
        progressAnimator.SetValue(startRatio);

        // newSlider starts level with oldSlider, so only the gained part animates after the 1.5
        // second delay.
        newSlider.value = progressAnimator.value;

        DoAfterDelay(1.5f, delegate {
            if(progressAnimator)
                progressAnimator.QueueAnimation(newRatio, 0.6f);
        });

        // buttons
        eraButtonGO.SetActive(false);
        closeButtonGO.SetActive(true);
    }

    void Update() {
        if (progressAnimator.isAnimating) {
            newSlider.value = progressAnimator.value;
        }
        else if (newSlider.value >= 1) {
            if (stateManager.worldState.economy.GetEraRank() > 0) {
                progressText.text = "READY TO PROGRESS ERA!";
                eraButtonGO.SetActive(true);
                closeButtonGO.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Multiplies by 10000 before integer division to keep four decimal places, then goes through a
    /// string to get a float; e.g. 2500 of 10000 gives 2500, which is parsed and divided back to
    /// 0.25. Scaled results above 100000 return 1 early, other results above 1 are clamped to 1, a
    /// failed parse gives 0, and a max of zero throws on division.
    /// </summary>
    public static float GetRatioAndClampTo01(BigInteger value, BigInteger max) {

        float ret = 0;

        // need higher resolution if BigInteger is too big
        const int multiplier = 10000;
        BigInteger newValue = value * multiplier / max;
        
        if(newValue > 100000) {
            return 1f;
        }

        string s = newValue.ToNumberString();

        if (float.TryParse(s, out ret)) {
            
            ret /= multiplier;
            return (ret > 1) ? 1 : ret;
        }
        else {
            return 0;
        }
    }
}
