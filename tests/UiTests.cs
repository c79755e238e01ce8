using System.Collections.Generic;
using System.Linq;
using PRISAREN.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Rules of the game's UI controllers: the popup queue and the tutorial's step order.
[Collection("EngineLoop")]
public class UiTests
{
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame(0.05f);
    }

    static PopupAnimator NewPopupAnimator()
    {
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
        Assert.Same(first, animator.currentPopup);

        first.result = 3;
        int secondId = animator.ShowPopup(second.gameObject, (v, r) => ended.Add((v.name, r)), isPrefab: false);

        // the first one's callback gets its result as soon as it starts hiding; the second waits
        Assert.NotEqual(firstId, secondId);
        Assert.Equal(new[] { ("first", 3) }, ended);
        Assert.Same(first, animator.currentPopup);

        Frames(20);
        Assert.Same(second, animator.currentPopup);
        Assert.Equal(secondId, animator.currentPopupId);
        Assert.True(first == null, "the first popup is destroyed once hidden");

        // the second one's done button closes it
        second.doneButton.onClick.Invoke();
        Frames(20);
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
        animator.HidePopup(queuedId);
        Frames(20);

        Assert.False(animator.showingPopup);
        Assert.Null(animator.currentPopup);
    }

    [Fact]
    public void TutorialStepsWaitForTheStepsTheyBuildOn()
    {
        TutorialStep[] steps = new TutorialList().Level0();
        foreach (TutorialStep step in steps) step.DefineDependencies();
        TutorialStep Step(int id) => steps.Single(s => s.ID() == id);

        // every step of the first level has its own flag
        Assert.Equal(steps.Length, steps.Select(s => s.ID()).Distinct().Count());
        Assert.All(steps, s => Assert.Contains(s.ID(), TutorialStepID.FLAGS));

        var none = new List<int>();
        var settled = new List<int> { TutorialStepID.GAME_INTRODUCTION, TutorialStepID.ECONOMY_INTRODUCTION };
        Assert.True(Step(TutorialStepID.GAME_INTRODUCTION).DependenciesComplete(none));
        Assert.False(Step(TutorialStepID.PRE_RUN_DIRECTION).DependenciesComplete(none));
        Assert.True(Step(TutorialStepID.PRE_RUN_DIRECTION).DependenciesComplete(settled));
        Assert.False(Step(TutorialStepID.HEART_INTRODUCTION).DependenciesComplete(settled));
        settled.Add(TutorialStepID.POST_RUN_DIRECTION);
        Assert.True(Step(TutorialStepID.HEART_INTRODUCTION).DependenciesComplete(settled));
    }
}
