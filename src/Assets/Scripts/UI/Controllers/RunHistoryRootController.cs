/*
 * Shows the player's past runs. OnStart switches the map to run view and creates the run-history
 * popup under the UI root. It wires the popup's run click to InspectRun and its close to normal
 * mode. Inspecting a run replays its end animation with hex fetching off, skips to the end, and
 * re-enables fetching 0.5 s after it completes. OnEnd hides the popup and clears run visuals.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunHistoryRootController : RootUIController {

	RunHistoryPopupView popupView;
	int runIndex = 0;


	public RunHistoryRootController() {
	}
	
	protected RunMapController map {
		get {
			return (RunMapController) mapContainer.controller;
		}
	}

	public override DisplayMode mode {
		get {
			return DisplayMode.RUN;
		}
	}

	public override void OnStart() {
		base.OnStart();
		mapContainer.SwitchToRun();
		rootUI.ShowNoFooter();
		rootUI.ShowNoHeader();
		rootUI.ClearGradient();

		var go = GameObject.Instantiate (store.runHistoryPopup);
		go.transform.SetParent (uiManager.uiGO.transform, false);
		popupView = go.GetComponent<RunHistoryPopupView> ();
		popupView.onRunClick += InspectRun;
		popupView.onCloseClick += main.SwitchMode<NormalRootController>;
		popupView.Initialize ();
	}

	public override void OnEnd() {
		base.OnEnd();

		popupView.Hide ();
		map.ClearRunVisuals();
		mapContainer.EnableHexFetching();
	}

	public override void ExecuteScreen(Screen screen) {
	}

	public override void CancelScreen(Screen screen) {
	}

	public void InspectRun(RunSummaryModel run) {
		CenterOnRun (run);
		popupView.SwitchToRunInspector (run);
	}

	/// <summary>
	/// Clamps the index into the run list, e.g. with 3 runs, 5 becomes 2 and -1 becomes 0. An empty
	/// list does nothing.
	/// </summary>
	public void InspectRun(int newIndex) {
		var runsLength = currentPlayer.runs.Count;
		if (runsLength == 0) {
			return;
		}
		if (newIndex >= runsLength) {
			newIndex = runsLength - 1;
		}
		if (newIndex < 0) {
			newIndex = 0;
		}
		runIndex = newIndex;
		var run = currentPlayer.runs[runIndex];

		InspectRun (run);
	}

	private void CenterOnRun(RunSummaryModel run) {
		mapContainer.DisableHexFetching();
		map.RunEndAnimation(run, false, () => {
			DoAfterDelay(0.5f, mapContainer.EnableHexFetching);
		}, false);
		map.SkipRunEndAnimation();
	}

	private void HandleLeftClick() {
		InspectRun(runIndex - 1);
	}
	
	private void HandleRightClick() {
		InspectRun(runIndex + 1);
	}

}
