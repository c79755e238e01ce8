/*
 * Panel that summarises a finished run under three tabs (run, hexes, resources), with one visible
 * at a time. It slides vertically: a ValueAnimator holds the y offset, from -height when hidden to
 * 0 when shown, and Update copies it to the anchored position while it animates. Setup fills the
 * texts from a RunSummaryModel in the current player's units and says who stole resources from
 * whom. The done button is forwarded through onMainClick.
 */
#pragma warning disable 0649
using System;

using UnityEngine;
using UnityEngine.UI;

public class RunSummaryView : RAEMonoBehaviour {
    public ValueAnimator yAnimator;
    public RectTransform rect;

    public event Action onMainClick;

    public Button done;

    public Button runButton;
    public Button hexesButton;
    public Button resourcesButton;
    
    public GameObject runInfo;
    public GameObject hexesInfo;
    public GameObject resourcesInfo;

    public Text distanceLabel; 

    public Text durationText;

    public Text distanceText;
    public Text averageSpeedText;
    public Text calloryBurnedText;

    public Text hexesReinforcedText;
    public Text hexesConqueredText;
    public Text hexesSkirmishedText;
    public Text hexesAffectedText;

    public Text raiderText;
    public Text wheatStolenText;
    public Text woodStolenText;
    public Text rockStolenText;
    public Text coinStolenText;

    public void Initialize() {
        done.onClick.AddListener(delegate {
            if (onMainClick != null) {
                onMainClick();
            }
        });

        runButton.onClick.AddListener(delegate {
            SwitchToRun();
        });

        hexesButton.onClick.AddListener(delegate {
            SwitchToHexes();
        });

        resourcesButton.onClick.AddListener(delegate {
            SwitchToResources();
        });

        // Starts the animator at the hidden position; the rect itself moves only once an animation
        // runs or Show or Hide is called without animation.
        yAnimator.SetValue(-rect.rect.height);
    }

    public void Setup(RunSummaryModel run, PlayerModel raider, PlayerModel target) {
        // Hours appear only when nonzero, and each part is padded to two digits: 1h 5m 7s gives
        // 01:05:07, and 0h 12m 3s gives 12:03.
        durationText.text = (run.hourDuration > 0 ? (run.hourDuration < 10 ? "0" + run.hourDuration : run.hourDuration.ToString()) + ":" : string.Empty) + 
                                (run.minuteDuration < 10 ? "0" + run.minuteDuration : run.minuteDuration.ToString()) + ":" + 
                                (run.secondDuration < 10 ? "0" + run.secondDuration : run.secondDuration.ToString());

        distanceLabel.text = currentPlayer.useImperial ? "MILES\nPER HOUR" : "KM\nPER HOUR";

        distanceText.text = currentPlayer.useImperial ? run.distanceInMilesText : run.distanceInKMText;
        // "n1" formats with one decimal place; calories are truncated by the int cast.
        averageSpeedText.text = currentPlayer.useImperial ? run.averageSpeedMilesPerHour.ToString("n1") : run.averageSpeedKMPerHour.ToString("n1");
        calloryBurnedText.text = ((int)run.calloriesBurned).ToString() + "cal";

        hexesAffectedText.text = run.hexesAffectedCount.ToString();

        // A null target means nothing was stolen. Otherwise the wording depends on whether the
        // raider or the target is the current player, compared with ==.
        if (target != null) {
            if (raider == currentPlayer) {
                raiderText.text = "Resources you have stolen from "+target.name;
            } else if (target == currentPlayer) {
                raiderText.text = "Resources " + raider.name + " stole from you";
            } else {
                raiderText.text = "Resources " + raider.name + " stole from " + target.name;
            }
        } else {
            raiderText.text = "No resource stolen during a patrol";
        }
        
        // The hexes tab is the one open after every Setup.
        SwitchToHexes();
    }

    public void Update() {
        if (yAnimator.isAnimating) {
            rect.anchoredPosition = new Vector2(0, yAnimator.value);
        }
    }

    /// <summary>
    /// Clears subscribers first so no handler outlives the panel. The inner Destroy(gameObject)
    /// resolves to Unity's static Object.Destroy, not to this method.
    /// </summary>
    public void Destroy() {
        onMainClick = null;

        Destroy(gameObject);
    }

    private void SwitchToRun() {
        runInfo.SetActive(true);
        hexesInfo.SetActive(false);
        resourcesInfo.SetActive(false);
    }

    private void SwitchToHexes() {
        runInfo.SetActive(false);
        hexesInfo.SetActive(true);
        resourcesInfo.SetActive(false);
    }

    private void SwitchToResources() {
        runInfo.SetActive(false);
        hexesInfo.SetActive(false);
        resourcesInfo.SetActive(true);
    }

    public void Hide(bool animated) {
        if (animated) {
            yAnimator.ClearQueue();
            yAnimator.QueueAnimation(-rect.rect.height, 0.4f);
        } else {
            // The unanimated path writes the position directly, because Update moves the rect only
            // while the animator is animating.
            yAnimator.SetValue(-rect.rect.height);
            rect.anchoredPosition = new Vector2(0, yAnimator.value);
        }
    }

    public void Show(bool animated) {
        if (animated) {
            yAnimator.ClearQueue();
            yAnimator.QueueAnimation(0, 0.4f);
        } else {
            yAnimator.SetValue(0);
            rect.anchoredPosition = new Vector2(0, yAnimator.value);
        }
    }
}
