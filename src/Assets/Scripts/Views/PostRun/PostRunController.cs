/*
 * Drives the post-run screens as a small state machine: each step instantiates a view prefab under
 * parentGO and passes it a callback that destroys it and moves on. The path runs from highlights
 * to yield, which is skipped for runs flagged as cheating. After that, debug mode, first-run
 * status and run duration choose run stats, the replay, or finishing at once. The map controller
 * plays the replay, and ReplayState tracks play, pause, skip and end; from the replay the share
 * view can be opened and closed again. Finishing sends analytics, tears down the views and invokes
 * onDone with the share flag.
 */
using RAE.Models;
using PRISAREN.Views.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PRISAREN.Views.PostRun {
 public class PostRunController : RAEObject {
  /// <summary>
  /// Called from OnDone with the flag OnDone received; it is invoked without a null check, so it
  /// must be assigned before the sequence can end.
  /// </summary>
  public System.Action<bool> onDone;

  GameObject parentGO;
  PostRunHighlightView highlightView;
  PostRunYieldView yieldView;
  PostRunRunStatsView runStatsView;
  PostRunShareView shareView;
  PostRunReplayView replayView;

  PostRunState state;
  ReplayState replayState;
  RunSummaryModel run;
  RunMapController map;

  /// <summary>
  /// Set only when the player resumes the replay from pause, and reported as the Watched analytics
  /// value.
  /// </summary>
  bool replayWatched = false;

  /// <summary>
  /// Hides the root UI header and footer and starts the highlight step right away, so the sequence
  /// begins as soon as the controller is constructed.
  /// </summary>
  public PostRunController(GameObject parentGO, RootUIContainer rootUI, RunMapController map, RunSummaryModel run, PlayerModel currentPlayer, PlayerModel targetPlayer) {
   this.parentGO = parentGO;
   this.map = map;
   this.run = run;

   rootUI.ShowNoFooter();
   rootUI.ShowNoHeader();
   ToHighlight();
  }

  void ToHighlight() {
   var go = GameObject.Instantiate(PrefabStore.store.postRunHighlight);
   go.transform.SetParent(parentGO.transform, false);
   highlightView = go.GetComponent<PostRunHighlightView>();

   // Runs shorter than 0.05 km show the pace stat as a fixed label, since that formatter ignores
   // its argument.
   System.Func<float, string> durationToString;
   if (run.distanceInKM < .05f) {
    durationToString = (a) => { return "STATIC"; };
   } else {
    durationToString = (a) => { return RunSummaryModel.TimeToPace((int)a); };
   }

   // Imperial and metric branches differ only in the pace and distance fields and the unit suffix.
   // In each, the third stat is the castle count when any castles were claimed, and the distance
   // otherwise.
   if (currentPlayer.useImperial) {
    System.Func<float, string> distanceToString = (distance) => { return distance.ToString("n1") + "mi"; };
    if (run.castlesClaimed != null && run.castlesClaimed.Count > 0) {
     var count = run.castlesClaimed.Count;
     // Each stat is passed as label, icon, start, target, count speed and formatter. For example,
     // hexes count from 0 at speed 8, and pace counts down from 600 at speed 30.
     highlightView.Setup(
       HandleEndHighlight,
       "Total hexes affected", null, 0, run.hexesAffectedCount, 8, (a) => { return ((int)a).ToString(); },
       "Average pace (miles)", null, 600, run.imperialPace, 30, durationToString,
       "Castle" + (count == 1 ? string.Empty : "s"), store.castleIcon, 1, count, 3, (d) => { return Mathf.Max((int)d, 1).ToString(); }
       );
    } else {
     highlightView.Setup(
       HandleEndHighlight,
       "Total hexes affected", null, 0, run.hexesAffectedCount, 8, (a) => { return ((int)a).ToString(); },
       "Average pace (miles)", null, 600, run.imperialPace, 30, durationToString,
       "Distance", null, 0, run.distanceInMiles, 1, distanceToString
       );
    }
   } else {
    System.Func<float, string> distanceToString = (distance) => { return distance.ToString("n1") + "km"; };
    if (run.castlesClaimed != null && run.castlesClaimed.Count > 0) {
     var count = run.castlesClaimed.Count;
     highlightView.Setup(
       HandleEndHighlight,
       "Total hexes affected", null, 0, run.hexesAffectedCount, 8, (a) => { return ((int)a).ToString(); },
       "Average pace (km)", null, 600, run.pace, 30, durationToString,
       "Castle" + (count == 1 ? string.Empty : "s"), store.castleIcon, 1, count, 3, (d) => { return Mathf.Max((int)d, 1).ToString(); }
       );
    } else {
     highlightView.Setup(
       HandleEndHighlight,
       "Total hexes affected", null, 0, run.hexesAffectedCount, 8, (a) => { return ((int)a).ToString(); },
       "Average pace (km)", null, 600, run.pace, 30, durationToString,
       "Distance", null, 0, run.distanceInKM, 1, distanceToString
       );
    }
   }

   state = PostRunState.HIGHLIGHTS;
  }

  void HandleEndHighlight() {
   highlightView.Destroy();
   // Cheating runs skip the yield screen and go straight to the post-yield decision.
   if (run.isCheating) {
    AfterYield();
   } else {
    ToYield();
   }
  }

  void ToYield() {
   var go = GameObject.Instantiate(PrefabStore.store.postRunYield);
   go.transform.SetParent(parentGO.transform, false);
   yieldView = go.GetComponent<PostRunYieldView>();
   // The yield view gets the affected hex count, the world economy's current profit per hex and
   // the coins collected.
   yieldView.Setup(() => {
    yieldView.Destroy();
    AfterYield();
   }, run.hexesAffectedCount, stateManager.worldState.economy.profitPerHex.Value, run.coinsCollected);
  }

  /// <summary>
  /// Debug builds always show run stats. Otherwise, a run shorter than SHORT_RUN_DURATION goes to
  /// the replay on the player's first run (runCount 0) and ends immediately without sharing on
  /// later runs. Longer runs always go to run stats.
  /// </summary>
  void AfterYield() {
   if (Consts.DEBUG) {
    ToRunStats();
    return;
   }

   if (currentPlayer.runCount == 0) {
    if (run.duration < Consts.Run.SHORT_RUN_DURATION) {
     ToReplay();
    } else {
     ToRunStats();
    }
   } else {
    if (run.duration < Consts.Run.SHORT_RUN_DURATION) {
     OnDone(false);
    } else {
     ToRunStats();
    }
   }
  }

  void ToRunStats() {
   var go = GameObject.Instantiate(PrefabStore.store.postRunRunStats);
   go.transform.SetParent(parentGO.transform, false);
   runStatsView = go.GetComponent<PostRunRunStatsView>();
   // Destroy(true) runs before ToReplay, and SetAsLastSibling afterwards keeps this view drawn
   // above the replay UI created in between.
   runStatsView.Setup(() => {
    runStatsView.Destroy(true);
    ToReplay();
    runStatsView.transform.SetAsLastSibling();
   }, run);
   state = PostRunState.RUN_STATS;
  }

  void ToReplay() {
   var go = GameObject.Instantiate(PrefabStore.store.postRunReplayUI);
   go.transform.SetParent(parentGO.transform, false);
   replayView = go.GetComponent<PostRunReplayView>();
   replayView.Initialize();
   replayView.ShowPause();
   replayView.onSkipClick += SkipReplay;
   replayView.onPlayPauseClick += PlayPauseReplay;
   // HandleReplayEnd is the end callback; the last argument is 90 when the run picked up crates
   // and 0 otherwise.
   map.RunEndAnimation(run, true, HandleReplayEnd, true, run.crateCount > 0 ? 90 : 0);

   state = PostRunState.REPLAY;
   // Starting in PAUSE means the first play/pause click takes the resume branch, which marks the
   // replay as watched.
   replayState = ReplayState.PAUSE;
  }

  /// <summary>
  /// The first skip jumps the animation to its end and switches to playback controls (OVER); a skip
  /// while already OVER opens the share view.
  /// </summary>
  void SkipReplay() {
   if (state != PostRunState.REPLAY) {
    Debug.LogError("Can't skip replay if not in replay");
    return;
   }
   map.SkipRunEndAnimation();
   if (replayState == ReplayState.OVER) {
    ToShare();
   } else {
    replayView.ShowPlayback();
    replayState = ReplayState.OVER;
   }
  }

  /// <summary>
  /// Called by the map when the animation ends. If the map reports it was cancelled, the share view
  /// opens; otherwise the controller waits in OVER for a replay or skip.
  /// </summary>
  void HandleReplayEnd() {
   if (map.cancelled) {
    ToShare();
   } else {
    replayView.ShowPlayback();
    replayState = ReplayState.OVER;
   }
  }

  /// <summary>
  /// Cycles OVER to PLAY by restarting, PLAY to PAUSE by pausing, and PAUSE to PLAY by resuming;
  /// only resuming sets replayWatched.
  /// </summary>
  void PlayPauseReplay() {
   if (state != PostRunState.REPLAY) {
    Debug.LogError("Can't skip replay if not in replay");
    return;
   }
   switch (replayState) {
   case ReplayState.OVER:
    replayView.ShowPlay();
    map.RestartRunEndAnimation(run, true, HandleReplayEnd, run.crateCount > 0 ? 90 : 0);
    replayState = ReplayState.PLAY;
    break;
   case ReplayState.PLAY:
    replayView.ShowPause();
    map.PauseRunEndAnimation();
    replayState = ReplayState.PAUSE;
    break;
   case ReplayState.PAUSE:
    replayWatched = true;
    replayView.ShowPlay();
    map.ResumeRunEndAnimation();
    replayState = ReplayState.PLAY;
    break;
   }
  }

  /// <summary>
  /// The guard makes a second call while sharing do nothing. The replay UI is hidden rather than
  /// destroyed, so closing the share view can reactivate it and return to REPLAY.
  /// </summary>
  void ToShare() {
   if (state == PostRunState.SHARE) {
    return;
   }
   state = PostRunState.SHARE;
   replayView.gameObject.SetActive(false);
   var go = GameObject.Instantiate(PrefabStore.store.postRunShare);
   go.transform.SetParent(parentGO.transform, false);
   shareView = go.GetComponent<PostRunShareView>();
   shareView.Setup(run);
   shareView.onDoneClick += OnDone;
   shareView.onCloseClick += () => {
    shareView.Destroy();
    replayView.gameObject.SetActive(true);
    state = PostRunState.REPLAY;
   };
  }

  /// <summary>
  /// Sends Yes/No values for watched and shared, destroys the views, then hands the flag to onDone.
  /// </summary>
  void OnDone(bool hasShared) {

   Analytics.Track("Run_Replay",
       new System.Collections.Generic.Dictionary<string, object>()
      {
				{ "Watched", replayWatched ? "Yes" : "No" },
				{ "Shared", hasShared ? "Yes" : "No" }
      });

   Destroy();
   onDone(hasShared);
  }

  /// <summary>
  /// Tears down every view reference that is still non-null; run stats is removed here without its
  /// exit animation.
  /// </summary>
  public void Destroy() {
   if (highlightView != null) highlightView.Destroy();
   if (yieldView != null) yieldView.Destroy();
   if (runStatsView != null) runStatsView.Destroy(false);
   if (shareView != null) shareView.Destroy();
   if (replayView != null) replayView.Destroy();
  }

  enum PostRunState {
   HIGHLIGHTS,
   ACHIEVEMENTS,
   REPLAY,
   EMPIRE_STATS,
   RUN_STATS,
   SHARE
  }

  /// <summary>
  /// OVER means the animation reached its end or was skipped, and the replay UI shows playback
  /// controls.
  /// </summary>
  enum ReplayState {
   PLAY,
   PAUSE,
   OVER
  }
 }
}
