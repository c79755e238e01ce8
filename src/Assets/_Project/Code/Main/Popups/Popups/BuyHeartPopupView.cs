/*
 * Shows the out-of-hearts prompt with buy and wait buttons, a live refill countdown and a heart
 * refill animation. Initialize wires the buttons to the onClickBuy and onClickWait events. Setup
 * must then supply the delegate that Update polls every frame. ShowFillAnimation blocks further
 * button input while a coroutine fades the prompt, fills each heart in turn and finally calls the
 * given callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class BuyHeartPopupView : PopupView {

    public event Action onClickBuy;
    public event Action onClickWait;

    public Color buyEnabledColor;
    public Color buyDisabledColor;
    public CanvasGroup promptGroup;
    public Button buyButton;
    public Button waitButton;
    public Graphic buyGraphic;
    public TMP_Text gemText;
    public TMP_Text costText;
    public TMP_Text indicationText;

    public GameObject animationGroup;
    public Image[] heartFills;
    public RectTransform[] heartTransforms;
    public TMP_Text fullEnergyText;

    private BuyHeartPopupDelegate viewDelegate;

    public override PopupController CreateController() {
        return new BuyHeartPopupController();
    }

    public override void Initialize() {
        buyButton.onClick.AddListener(delegate {
            // Clicks are ignored once noInput is set, which happens when the fill animation
            // starts.
            if (onClickBuy != null && !noInput) {
                onClickBuy();
            }
        });

        waitButton.onClick.AddListener(delegate {
            if (onClickWait != null && !noInput) {
                onClickWait();
            }
        });
        promptGroup.alpha = 1f;
        animationGroup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Setup must run before the first Update, because viewDelegate is read here without a null
    /// check.
    /// </summary>
    void Update() {
        // TimeSpan.FromSeconds gives an hh:mm:ss form; for example 125 seconds shows as 00:02:05.
        indicationText.text = "Don't worry you can wait for one to refill in <b>" +
                            TimeSpan.FromSeconds(viewDelegate.GetRemainingHeartCooldown()).ToString() + "</b> \nor refill using gems.";
    }

    public void Setup(BuyHeartPopupDelegate viewDelegate) {
        this.viewDelegate = viewDelegate;

        var availableGem = viewDelegate.GetGem();
        var costGem = viewDelegate.GetHeartGemCost();
        // Only the buy graphic's color reflects affordability; the button stays clickable, and the
        // controller decides whether the gems are enough.
        buyGraphic.color = availableGem >= costGem ? buyEnabledColor : buyDisabledColor;

        gemText.text = availableGem.ToString();
        costText.text = costGem.ToString();
    }

    private bool noInput = false;

    public void ShowFillAnimation(Action onDone) {
        // noInput is not cleared anywhere in this class, so both buttons stay inert until the view
        // goes away.
        noInput = true;
        StartCoroutine(Animation(onDone));
    }

    private System.Collections.IEnumerator Animation(Action onDone) {
        var HEART_COUNT = heartFills.Length;
        for (int i = 0; i < HEART_COUNT; i++) {
            heartFills[i].fillAmount = 0f;
        }
        fullEnergyText.gameObject.SetActive(false);

        // Fades the prompt from alpha 1 to 0 over 0.4 s; for example, 0.1 s in, t = 1 - 0.1/0.4 =
        // 0.75.
        var start = Time.time;
        var end = start + 0.4f;
        while (Time.time < end) {
            var t = 1f - (Time.time - start)/(end - start);
            promptGroup.alpha = t;
            yield return null;
        }
        // Each loop is followed by its exact end value, because the last frame can stop short of
        // the deadline.
        promptGroup.alpha = 0f;
        animationGroup.gameObject.SetActive(true);

        // For each heart in turn: scale 1 to 1.2 over 150 ms, fill 0 to 1 over 500 ms, then scale
        // 1.2 back to 1 over 150 ms, about 0.8 s per heart. heartTransforms needs at least as many
        // entries as heartFills.
        for (int i = 0; i < heartFills.Length; i++) {
            start = Time.time;
            end = start + 150f/1000f;
            while (Time.time < end) {
                var t = 1f + (1.2f - 1f) * (Time.time - start)/(end - start);
                heartTransforms[i].localScale = new Vector3(t, t, t);
                yield return null;
            }
            heartTransforms[i].localScale = new Vector3(1.2f, 1.2f, 1.2f);

            start = Time.time;
            end = start + 500f/1000f;
            while (Time.time < end) {
                var t = (Time.time - start)/(end - start);
                heartFills[i].fillAmount = t;
                yield return null;
            }
            heartFills[i].fillAmount = 1f;

            start = Time.time;
            end = start + 150f/1000f;
            while (Time.time < end) {
                var t = 1.2f + (1f - 1.2f) * (Time.time - start) / (end - start);
                heartTransforms[i].localScale = new Vector3(t, t, t);
                yield return null;
            }
            heartTransforms[i].localScale = new Vector3(1f, 1f, 1f);
        }

        // After all the hearts, waits 0.2 s, shows the full-energy text, holds it for 1.3 s, then
        // hands control back through onDone.
        yield return new WaitForSeconds(0.2f);
        fullEnergyText.gameObject.SetActive(true);

        yield return new WaitForSeconds(1.3f);

        onDone();
    }
}
