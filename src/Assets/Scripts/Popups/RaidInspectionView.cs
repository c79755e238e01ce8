/*
 * Shows that the player was raided. It wraps a RunSummaryView and adds a header that slides in and
 * out. Initialize must run first; it starts the summary hidden. Setup fills the header text and
 * the summary, and Show and Hide drive both parts together.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaidInspectionView : MonoBehaviour {
    /// <summary>
    /// Subscriptions go straight to the summary view's main click, so `runSummaryView` must be
    /// assigned before anyone subscribes.
    /// </summary>
    public event Action onDone {
        add {
            runSummaryView.onMainClick += value;
        }
        remove {
            runSummaryView.onMainClick -= value;
        }
    }

    // Components.
    public RunSummaryView runSummaryView;
    public ValueAnimator headerY;
    public RectTransform headerRect;
    public Text headerText;
    public TMP_Text raiderUsernameText;
    public TMP_Text raiderLevelText;

    /// <summary>
    /// Update copies the animator value into the header's y position only while an animation is
    /// running.
    /// </summary>
    void Update() {
        if (headerY.isAnimating) {
            headerRect.anchoredPosition = new Vector2(0, headerY.value);
        }
    }

    public void Initialize() {
        runSummaryView.Initialize();

        runSummaryView.Hide(false);
    }

    public void Setup(RunSummaryModel run, PlayerModel raider, PlayerModel target) {
        // The level shown is always 1. The `target` player only reaches the summary view.
        SetRaider(raider.name, 1);

        runSummaryView.Setup(run, raider, target);
    }

    public void Show() {
        runSummaryView.Show(true);

        headerY.ClearQueue();
        headerY.QueueAnimation(0, .4f, 0f);
    }

    /// <summary>
    /// The animated path slides the header to its own height. The instant path sets the value and
    /// the position directly, because Update stops copying when nothing is animating.
    /// </summary>
    public void Hide(bool animated) {
        runSummaryView.Hide(animated);

        if (animated) {
            headerY.ClearQueue();
            headerY.QueueAnimation(headerRect.rect.height, .4f, 0f);
        }
        else {
            headerY.ClearQueue();
            headerY.SetValue(headerRect.rect.height);
            headerRect.anchoredPosition = new Vector2(0, headerY.value);
        }
    }

    void SetRaider(String username, int level) {
        // A null username leaves a blank name, so the header reads "YOU WERE RAIDED BY , LEVEL 1".
        headerText.text = "YOU WERE RAIDED BY " + username?.ToUpper() + ", LEVEL " + level;
        // Null or empty names pass through unchanged, and any other name is upper-cased.
        raiderUsernameText.text = String.IsNullOrEmpty(username) ? username : username.ToUpper();
        raiderLevelText.text = "LEVEL " + level;
    }

    public void ClearListeners() {
    }
}
