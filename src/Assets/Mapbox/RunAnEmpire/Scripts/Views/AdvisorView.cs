/*
 * Shows and hides an advisor figure and its speech bubble by scaling both between 0 and 1 over 0.4
 * seconds. A ValueAnimator holds the scale and Update reads it each frame; once a hide finishes,
 * the whole object is deactivated. Button clicks are forwarded through onClick.
 */
#pragma warning disable 0649
using UnityEngine;
using System;

using UnityEngine.UI;
using TMPro;

public class AdvisorView : RAEMonoBehaviour {
    public GameObject advisorGO;
    public GameObject bubbleGO;
    public TMP_Text text;
    public TMP_Text buttonText;

    public Button button;

    public event Action onClick;

    private ValueAnimator sizeAnimator;
    private bool shrinking;

    public string advice {
        set {
            text.text = value;
        }
    }

    public void Initialize() {
        // Initialize must run before the first Update, since Update reads this animator. Starting
        // at scale zero keeps the advisor invisible until Show.
        sizeAnimator = gameObject.AddComponent<ValueAnimator>();
          
        sizeAnimator.SetValue(0);

        advisorGO.transform.localScale = Vector2.zero;
        bubbleGO.transform.localScale = Vector2.zero;

        button.onClick.AddListener(delegate {
            if (onClick != null) {
                onClick();
            }
        });
    }

    private void Update() {
        if (sizeAnimator.isAnimating) {
            Vector3 toSet = new Vector3(sizeAnimator.value, sizeAnimator.value, 1);

            advisorGO.transform.localScale = toSet;
            bubbleGO.transform.localScale = toSet;
        } else if (shrinking) {
            gameObject.SetActive(false);
            shrinking = false;
        }
    }

    public void Show() {
        gameObject.SetActive(true);
        shrinking = false;

        sizeAnimator.ClearQueue();
        sizeAnimator.QueueAnimation(1, 0.4F);
    }

    public void Hide() {
        shrinking = true;

        sizeAnimator.ClearQueue();
        sizeAnimator.QueueAnimation(0, 0.4F);
    }

    public void ShowButton() {
        button.gameObject.SetActive(true);
    }

    public void HideButton() {
        button.gameObject.SetActive(false);
    }
}
