/*
 * Plays the whole first-run tutorial through the Play.Run host and then reads the saved
 * PlayerPrefs.json. The other tests build popups, a hold button and tutorial steps directly as
 * objects. They advance time with Frames, which steps EngineLoop by 0.05 s a frame. The popup
 * tests check that PopupAnimator and PopupContainer queue a second popup behind the first, and
 * which view and result each callback receives. The last test checks that tutorial steps report
 * their dependencies as complete only once the steps they need are listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRISAREN.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tutorial played through the host, then rules of the game's UI controllers: the popup queue, the hold button and the tutorial's step order.
[Collection("EngineLoop")]
public class UiTests
{
    [Fact]
    public void TheTutorialLeadsANewPlayerFromTheFirstCampThroughARunReminderAndTheFirstRun()
    {
        var data = Path.Combine(Path.GetTempPath(), "rae-test-" + Guid.NewGuid().ToString("N"));
        var pre = "click UI/PopupContainer/preRunDirectionPopup(Clone)/";
        var timer = "click UI/PopupContainer/setTimerPopup(Clone)/";
        // Twelve location updates, 15 s apart. Step i adds 0.0009·i to the latitude and 0.0004·i
        // to the longitude, from 48.8566, 2.3522 up to 48.86650, 2.35660 at i = 11.
        // InvariantCulture keeps a decimal point in the command whatever the machine's locale.
        var run = string.Concat(Enumerable.Range(0, 12).Select(i =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "location {0:F5} {1:F5}\nwait 15\n", 48.8566 + 0.0009 * i, 2.3522 + 0.0004 * i)));
        var output = Play.Run(Play.ToMainScreen +
            "click UI/footer(Clone)/leftButton\nwait 2\n" +
            "click UI/hexInspector(Clone)/cardContainer/districtCard(Clone)/buyButton\nwait 2\n" +
            "click Map/MapRoot/Hexes/hex -1741,12477\nwait 1\n" +
            "click UI/onboarding(Clone)/largeDoneButton\nwait 3\n" +
            // the advisor hires a hunter on each tap until the coins run out, then sends the player back to the map
            string.Concat(Enumerable.Repeat("click UI/advisorTapListener(Clone)\nwait 0.2\n", 6)) + "wait 3\n" +
            // "I'm more of a walker", Ok, Next, Next, "Set a reminder for later"
            pre + "choiceButtons2\n" + pre + "choiceButtons0\n" + pre + "choiceButtons0\n" + pre + "nextButton\n" +
            pre + "choiceButtons1\nwait 2\n" +
            timer + "dayUpButton\n" + timer + "confirmButton\nwait 1\nscreen\n" +
            "click UI/ForegroundPopupContainer/genericPopup(Clone)/middleButton\nwait 2\n" +
            // the first run, then its screens: highlight, yield, replay, share
            "click UI/footer(Clone)/mainButton\nwait 6\n" + run + "screen\nhold 1.5 UI/footer(Clone)/mainButton\nwait 3\n" +
            "click UI/postRunHighlight(Clone)/globalButton\nwait 1\nclick UI/postRunHighlight(Clone)/button\nwait 1\n" +
            "click UI/postRunHighlight(Clone)/button\nwait 2\nclick UI/postRunYield(Clone)/okButton\nwait 2\n" +
            "click UI/postRunReplayUI(Clone)/skipButton\nwait 2\nclick UI/postRunShare(Clone)/closeButton\nwait 5\nscreen\n" +
            "click UI/footer(Clone)/leftButton\nwait 2\nscreen\nquit\n", dataDir: data);

        Assert.Contains("FTUE_automation_explained", output);
        Assert.Contains("mainText \"We'll send you a run reminder at", output);
        Assert.Contains("TOMORROW\"", output);
        Assert.Contains("Run_Reminder", output);
        // The host keeps player prefs as JSON in the data directory, so the reminder can be read
        // back after the run.
        var prefs = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
        // The reminder is stored as Unix seconds and must fall between 23 hours and 24 hours plus
        // one minute after the moment of this check.
        Assert.InRange((long)prefs["RUN_REMINDER_KEY"] - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 23 * 3600, 24 * 3600 + 60);

        // the run header counts the run, and after the run the advisor sends the player to hire more workers
        Assert.Contains("runHeader(Clone)", output);
        Assert.Contains("distanceText \"1.13KM\"", output);
        Assert.Contains("FTUE_First_Run", output);
        Assert.Contains("text \"Well run, my liege!", output);
        // The part after the last "UI" line is the final dump, taken once the footer's left button
        // has been clicked.
        var last = output.Substring(output.LastIndexOf("\nUI\n", StringComparison.Ordinal));
        Assert.Contains("nameText \"Hunting Grounds\"", last);
        Assert.DoesNotContain("advisor(Clone)", last);
    }

    internal static void Frames(int count)
    {
        // Every frame advances 0.05 s, so 20 frames are 1 s and 40 frames are 2 s.
        for (int i = 0; i < count; i++) EngineLoop.Frame(0.05f);
    }

    internal static PopupAnimator NewPopupAnimator()
    {
        // Initialize comes after the position and overlay animators and the background have been
        // assigned.
        var go = new GameObject("popup-animator", typeof(RectTransform));
        var animator = go.AddComponent<PopupAnimator>();
        animator.positionAnimator = ValueAnimator.Create(go, 0);
        animator.overlayAlphaAnimator = ValueAnimator.Create(new GameObject("overlay"), 0);
        animator.background = new GameObject("background", typeof(RectTransform)).AddComponent<Image>();
        animator.Initialize();
        return animator;
    }

    static StaticPopupView NewStaticPopup(string name)
    {
        // The done button is made a child of the popup so that invoking its onClick closes this
        // popup.
        var go = new GameObject(name, typeof(RectTransform));
        var view = go.AddComponent<StaticPopupView>();
        view.doneButton = new GameObject("done", typeof(RectTransform)).AddComponent<Button>();
        view.doneButton.transform.SetParent(go.transform, false);
        return view;
    }

    [Fact]
    public void APopupShownOverAnotherWaitsUntilTheFirstHasSlidOut()
    {
        var animator = NewPopupAnimator();
        var first = NewStaticPopup("first");
        var second = NewStaticPopup("second");
        var ended = new List<(string, int)>();

        int firstId = animator.ShowPopup(first.gameObject, (v, r) => ended.Add((v.name, r)), isPrefab: false);
        Frames(20);
        // Twenty frames (1 s) are enough for the first popup to finish sliding in.
        Assert.Same(first, animator.currentPopup);

        // The result is set before the second popup arrives, so the first popup's callback
        // receives 3 once it starts hiding.
        first.result = 3;
        int secondId = animator.ShowPopup(second.gameObject, (v, r) => ended.Add((v.name, r)), isPrefab: false);

        // the first one's callback gets its result as soon as it starts hiding; the second waits
        Assert.NotEqual(firstId, secondId);
        Assert.Equal(new[] { ("first", 3) }, ended);
        Assert.Same(first, animator.currentPopup);

        Frames(20);
        Assert.Same(second, animator.currentPopup);
        Assert.Equal(secondId, animator.currentPopupId);
        // Unity's == reports a destroyed object as null, which Assert.Null would not detect.
        Assert.True(first == null, "the first popup is destroyed once hidden");

        // the second one's done button closes it
        second.doneButton.onClick.Invoke();
        Frames(20);
        // second.result was never set, so the done button ends it with 0.
        Assert.Equal(("second", 0), ended.Last());
        Assert.False(animator.showingPopup);
    }

    [Fact]
    public void ACancelledQueuedPopupIsNeverShown()
    {
        var animator = NewPopupAnimator();
        var first = NewStaticPopup("first");
        var queued = NewStaticPopup("queued");

        animator.ShowPopup(first.gameObject, null, isPrefab: false);
        Frames(20);
        int queuedId = animator.ShowPopup(queued.gameObject, null, isPrefab: false);
        // Hiding by id while the popup is still queued removes it before it ever appears.
        animator.HidePopup(queuedId);
        Frames(20);

        Assert.False(animator.showingPopup);
        Assert.Null(animator.currentPopup);
    }

    [Fact]
    public void AQueuedPopupHiddenByItsIdEndsWithoutTheViewAndResultOfThePopupBeforeIt()
    {
        BareMainManager.Use();
        var container = new PopupContainer(NewPopupAnimator().gameObject);
        var first = NewStaticPopup("first");
        var ended = new List<(string, int)>();

        container.ShowPopup(first.gameObject, (v, r) => ended.Add((v.name, r)), isPrefab: false);
        Frames(20);
        first.result = 3;
        // The callback allows a null view, because a popup hidden while queued ends without one.
        int queuedId = container.ShowPopup(NewStaticPopup("queued").gameObject, (v, r) => ended.Add((v == null ? null : v.name, r)), isPrefab: false);
        container.HidePopup(queuedId);
        Frames(20);

        // The queued popup ends with a null view and 0, not the first popup's view and its result
        // 3.
        Assert.Equal(new[] { ("first", 3), ((string)null, 0) }, ended);
        Assert.False(container.showingPopup);
    }

    [Fact]
    public void AHoldButtonKeepsTheHoldDurationItsCallerSetUp()
    {
        var button = new GameObject("hold", typeof(RectTransform)).AddComponent<ClickAndHoldButton>();
        // Setup(3) sets a 3-second hold. The two frames before the press let the component's
        // startup run, and the duration must survive it.
        button.Setup(3);
        int held = 0;
        button.onDurationClick = () => held++;
        Frames(2);

        button.OnPointerDown(null);
        // Two seconds into a 3-second hold nothing has fired yet.
        Frames(40); // 2 s
        Assert.Equal(0, held);
        Frames(30); // 3.5 s
        // By 3.5 s the callback has fired exactly once.
        Assert.Equal(1, held);
        button.OnPointerUp(null);
    }

    [Fact]
    public void TutorialStepsWaitForTheStepsTheyBuildOn()
    {
        TutorialStep[] steps = new TutorialList().Level0();
        // DependenciesComplete is used only after DefineDependencies has run on every step.
        foreach (TutorialStep step in steps) step.DefineDependencies();
        TutorialStep Step(int id) => steps.Single(s => s.ID() == id);

        // every step of the first level has its own flag
        Assert.Equal(steps.Length, steps.Select(s => s.ID()).Distinct().Count());
        Assert.All(steps, s => Assert.Contains(s.ID(), TutorialStepID.FLAGS));

        var none = new List<int>();
        var settled = new List<int> { TutorialStepID.GAME_INTRODUCTION, TutorialStepID.ECONOMY_INTRODUCTION };
        // GAME_INTRODUCTION needs nothing, so it is ready even with an empty list.
        Assert.True(Step(TutorialStepID.GAME_INTRODUCTION).DependenciesComplete(none));
        Assert.False(Step(TutorialStepID.PRE_RUN_DIRECTION).DependenciesComplete(none));
        // PRE_RUN_DIRECTION becomes ready once both introductions are listed.
        Assert.True(Step(TutorialStepID.PRE_RUN_DIRECTION).DependenciesComplete(settled));
        Assert.False(Step(TutorialStepID.HEART_INTRODUCTION).DependenciesComplete(settled));
        settled.Add(TutorialStepID.POST_RUN_DIRECTION);
        // HEART_INTRODUCTION also waits for POST_RUN_DIRECTION, so it is ready only after that
        // step is added.
        Assert.True(Step(TutorialStepID.HEART_INTRODUCTION).DependenciesComplete(settled));
    }
}
