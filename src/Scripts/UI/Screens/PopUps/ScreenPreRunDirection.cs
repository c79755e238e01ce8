/*
 * Runs a short scripted dialogue before the first run. An advisor asks about the player's running
 * habits, explains capturing hexes and earning coins with looping animations, and then offers a
 * trial run or a reminder. Each step rebuilds a fixed pool of choice buttons and wires them to the
 * next step, and several steps send an analytics event. The chosen outcome is stored in result
 * before onDone fires, which the controller uses to end the popup.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PreRunDirectionPopupController : PopupController {
    public PreRunDirectionPopupController() {}

    public override void Initialize (PopupView popupView) {
        base.Initialize(popupView);
        var view = (popupView as PreRunDirectionPopupView);
        // End runs only when the view raises onDone, which happens after the view has stored its
        // chosen result.
        view.onDone += End;
    }
}

public class PreRunDirectionPopupView : PopupView {

    /// <summary>
    /// Outcome codes stored in result; this view assigns only START_RUN_RESULT and SET_TIMER_RESULT
    /// itself.
    /// </summary>
    public const int CLOSE_RESULT = 0;
    public const int START_RUN_RESULT = 1;
    public const int SET_TIMER_RESULT = 2;

    public GameObject advisorGO;
    public GameObject choicesGO;
    public TMP_Text advisorText;
    public Button[] choiceButtons;
    public TMP_Text[] choiceTexts;
    public GameObject nextPreviousGO;
    public Button previousButton;
    public Button nextButton;
    public Image centralImage;

    public Sprite[] runAnimation;
    public Sprite[] coinAnimation;
    
    private Sprite[] _animation;

    private int _choiceButton;

    private int _animationKey;
    private float _lastAnimationTime;
    
    public override PopupController CreateController () {
        return new PreRunDirectionPopupController();
    }
    
    public override void Initialize () {
        AskAboutRunning();
    }
    
    private void Update() {
        // ShowAnimation draws frame 0 and leaves the key at 0, so the first tick redraws frame 0
        // and then moves the key on. Frame 0 therefore stays about 1.6 seconds, and every later
        // frame about 0.8 seconds.
        if (Time.time - _lastAnimationTime > 0.8f && _animation != null) {
            centralImage.sprite = _animation[_animationKey];
            _lastAnimationTime = Time.time;
            _animationKey = (_animationKey+1)%_animation.Length;
        }
    }
    
    // UI SECTION
    
    public event Action onDone;
    
    /// <summary>
    /// Entry step: each of the three habit answers logs a different frequency value and then joins
    /// the same explanation slides.
    /// </summary>
    private void AskAboutRunning() {
        ShowAdvisor("Hmm... to move this empire forwards we're going to need more land to build on,and more money to invest. To get both you'll need to take your hunters out exploring.\n\nSpeaking of which , how much running do you do?");
        HideAnimation();
        ClearButtons();
        ShowButton("I already run quite often", RunQuiteOften);
        ShowButton("I'm just getting started", JustGettingStarted);
        ShowButton("I'm more of a walker", Walker);
    }

    private void RunQuiteOften () {
        Analytics.TrackFTUE("run_habit", new Dictionary<string, object> { { "frequency", "high" } });
        ShowAdvisor("Ah excellent!\n\nWe knew you were the right choice to lead us.\n\nlet me show you how you can supercharge your running...");
        ClearButtons(); 
        ShowButton("Ok", RunExplanationSlide1);
    }

    private void JustGettingStarted () {
        Analytics.TrackFTUE("run_habit", new Dictionary<string, object> { { "frequency", "low" } });
        ShowAdvisor ("Ah excellent!\n\nYou can take things at a pace you're comfortable with. Remember to set yourself achievable goals.\n\nlet me show you how you can supercharge your running...");
        ClearButtons(); 
        ShowButton("Ok", RunExplanationSlide1);
    }

    private void Walker () {
        Analytics.TrackFTUE("run_habit", new Dictionary<string, object> { { "frequency", "walker" } });
        ShowAdvisor("Well that's not a problem! You can Walk An Empire too if you prefer.\n\nlet me show you how you can supercharge your activity...");
        ClearButtons(); 
        ShowButton("Ok", RunExplanationSlide1);
    }

    /// <summary>
    /// Reached from the habit answers, from Previous on the second slide and from the rules
    /// reminder, so the explanation can be replayed any number of times.
    /// </summary>
    private void RunExplanationSlide1 () {
        ShowAdvisor("Capture hexes to build on them. To capture a hex, run through or around it.");
        ShowAnimation(runAnimation);
        ClearButtons(); 
        ShowButton("Next", RunExplanationSlide2);
    }

    private void RunExplanationSlide2 () {
        Analytics.TrackFTUE("run_explanation_1");
        ShowAdvisor("Workers earn you money for every hex visited (even if visited before)");
        ShowAnimation(coinAnimation);
        ClearButtons(); 
        // Previous and Next reuse the separate pair of buttons rather than the choice pool, which
        // ClearButtons has just emptied.
        ShowPreviousNextButton(RunExplanationSlide1, RunOrSetTimer);
    }

    private void RunOrSetTimer () {
        Analytics.TrackFTUE("run_explanation_2");
        ShowAdvisor("Are you ready for a quick trial run? Try and capture one new hex if you can, but your speed and distance don't matter.");
        HideAnimation();
        ClearButtons();
        ShowButton("Let's do it", DoneAndStartRun);
        ShowButton("Set a reminder for later", DoneAndSetTimer);
        ShowButton("Remind me of the rules...", RunExplanationSlide1);
    }

    private void DoneAndStartRun () {
        Analytics.TrackFTUE("trial_run");
        // The result has to be set before Done, because onDone ends the popup and the caller reads
        // result afterwards.
        result = START_RUN_RESULT;
        Done();
    }

    private void DoneAndSetTimer () {
        Analytics.TrackFTUE("reminder_set_start");
        result = SET_TIMER_RESULT;
        Done();
    }

    private void Done () {
        if (onDone != null) {
            onDone();
        }
    }

    // HELPER FUNCTIONS

    private void ShowAdvisor (string text) {
        advisorGO.SetActive(true);
        advisorText.text = text;
    }

    private void ClearButtons () {
        // Buttons are reused between steps, so their old listeners must be removed; without this a
        // click would also run the handlers of earlier steps.
        _choiceButton = 0;
        nextPreviousGO.SetActive(false);
        previousButton.onClick.RemoveAllListeners();
        nextButton.onClick.RemoveAllListeners();
        for (int i = 0; i < choiceButtons.Length; i++) {
            choiceButtons[i].gameObject.SetActive(false);
            choiceButtons[i].onClick.RemoveAllListeners();
        }
    }

    private void ShowButton (string text, Action onClick) {
        choicesGO.SetActive(true);
        // Fills slots in call order starting from 0 after ClearButtons. The choiceButtons and
        // choiceTexts arrays need at least as many entries as the largest step shows, which is
        // three.
        choiceButtons[_choiceButton].gameObject.SetActive(true);
        choiceButtons[_choiceButton].onClick.AddListener(() => {onClick();});
        choiceTexts[_choiceButton].text = text;
        _choiceButton++;
    }

    private void HideAnimation () {
        centralImage.gameObject.SetActive(false);
    }

    private void ShowAnimation (Sprite[] anim) {
        // Restarting the timer and key makes each new animation begin at frame 0, whatever was
        // playing before.
        _lastAnimationTime = Time.time;
        _animationKey = 0;
        _animation = anim;
        centralImage.gameObject.SetActive(true);
        centralImage.sprite = _animation[_animationKey];
    }

    private void ShowPreviousNextButton (Action onPreviousClick, Action onNextClick) {
        nextPreviousGO.SetActive(true);
        previousButton.onClick.AddListener(() => {onPreviousClick();});
        nextButton.onClick.AddListener(() => {onNextClick();});
    }
}
