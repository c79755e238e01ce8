/*
 * Drives either a live run, optionally raiding a target player, or the processing of an external
 * run. OnStart subscribes to run-state events and then either starts the run or passes the
 * external run to ProcessRun. A live run may begin after a countdown, and the first run also gets
 * an intro popup. When a run ends, a post-run screen is queued: it shows the summary, then an
 * optional castle-naming signup or doubling offer, and finally submits the run. OnEnd removes all
 * four handlers and clears the run visuals.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunRootController : RootUIController {
	
	public static string POST_RUN_ANIMATION = "POST_RUN_ANIMATION";
	
	public ExternalRunModel runToProcess;
	public bool useCountdown;

	/// <summary>
	/// This constructor leaves targetPlayer null, so isRaiding is false, and useBackup and
	/// useCountdown are false.
	/// </summary>
	public RunRootController(ExternalRunModel runToProcess) {
		this.runToProcess = runToProcess;
	}

	public RunRootController(PlayerModel targetPlayer, bool useBackup, bool useCountdown) {
		this.targetPlayer = targetPlayer;
		this.useBackup = useBackup;
		this.useCountdown = useCountdown;
	}
	
	public PlayerModel targetPlayer { get; private set; }

	public bool useBackup { get; private set; }
	public bool isBackupOld { get; private set; }
	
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

	public bool isRaiding {
		get {
			return targetPlayer != null;
		}
	}

	public override void OnStart() {
		base.OnStart();

		mapContainer.SwitchToRun();
		mapContainer.EnableAvatarArrow();
		stateManager.worldState.ShowOnlyCurrentAndOtherEmpire(targetPlayer);
		stateManager.uiState.DeselectHex();
		stateManager.runState.onRunStarted += HandleRunStart;
		stateManager.runState.onRunEnd += HandleRunEnd;
		stateManager.runState.onRunSubmit += HandleRunSubmit;
		stateManager.runState.onRunForget += HandleRunForget;
		
		// A null external run means a live run; otherwise only ProcessRun is called.
		if (runToProcess == null) {
			// Read before StartRun, and ShowRunUI later uses this captured value.
			isBackupOld = stateManager.runState.isBackupOld;
			stateManager.runState.StartRun(targetPlayer, useBackup);
			// Resuming a backup does not spend a heart; a fresh run does.
			if (!useBackup) {
				stateManager.worldState.ConsumeHeart();
			}
			// A backup or no countdown shows the run UI at once. Otherwise the player's first run
			// gets the intro popup before the countdown, and later runs go straight to the
			// countdown.
			if (useBackup || !useCountdown) {
				ShowRunUI();
			} else if (currentPlayer.runCount == 1) {
				rootUI.ShowNoFooter();
				rootUI.ShowNoHeader();
				uiManager.popup.ShowPopup(store.runLoopSlidePopup, (_, res) => {
					StartCountdown();
				});
			} else {
				StartCountdown();
			}
		} else {
			stateManager.runState.ProcessRun(runToProcess.id, runToProcess.runPoints);
		}
	}

	public override void OnEnd() {
		base.OnEnd();
		
		mapContainer.EnableHexFetching();
		mapContainer.DisableAvatarArrow();
		stateManager.runState.onRunStarted -= HandleRunStart;
		stateManager.runState.onRunEnd -= HandleRunEnd;
		stateManager.runState.onRunSubmit -= HandleRunSubmit;
		stateManager.runState.onRunForget -= HandleRunForget;
		map.ClearRunVisuals();
	}

	public override void ExecuteScreen(Screen screen) {
		if (screen.name == POST_RUN_ANIMATION) {
			var run = ((RunSummaryModel) screen.data);
			// Hex fetching stays off while the post-run summary plays.
			mapContainer.DisableHexFetching();
			var summary = new PRISAREN.Views.PostRun.PostRunController(uiManager.uiGO, rootUI, map, run, currentPlayer, targetPlayer);
			summary.onDone = hasShared => {
				summary.Destroy();
				// A claimed castle with no email link leads to the advisor and a signup story that
				// can't be cancelled. Otherwise a run with no cheating, at least MIN_HEX_TO_DOUBLE
				// hexes and a run count above 0 is offered doubling; result 1 spends premium and
				// doubles the earnings.
				if (run.castlesClaimed != null && run.castlesClaimed.Count > 0 && !stateManager.IsLinkedToEmail()) {
					uiManager.MovePopupsToForeground();
					rootUI.advisorController.ToFront();
					rootUI.advisorController.ShowWithText(true, "Fantastic, you captured our empire's first castle! Now let's choose a name to fly above it", "Next", () => {
						rootUI.advisorController.Hide();
						SignupPopupView.disableCancel = true;
						uiManager.popup.ShowPopupStory(new SignupPopupStory(), (_, __) => {
							Done(screen, false, hasShared);
						});
					});
				} else if (!run.isCheating && run.hexesCount >= Consts.Run.MIN_HEX_TO_DOUBLE && currentPlayer.runCount > 0) {
					DoubleRunPopupController.coinEarning = run.coinsCollected;
					uiManager.popup.ShowPopup(store.doubleRunPopup, (v, result) => {
						if (result == 1) {
							stateManager.worldState.ConsumePremiumOfCurrentPlayer(GameDesign.design.premiumForDoubling);
							Done(screen, true, hasShared);
						} else {
							Done(screen, false, hasShared);
						}
					});
				} else {
					Done(screen, false, hasShared);
				}
			};
		}
	}

	/// <summary>
	/// Every post-run path ends here. The run is submitted before the screen finishes, and the
	/// onRunSubmit handler switches to normal mode.
	/// </summary>
	void Done(Screen screen, bool doubleEarning, bool hasShared) {
		stateManager.runState.SubmitRun(doubleEarning, hasShared);
		FinishScreen(screen);
	}

	public override void CancelScreen(Screen screen) {
	}

	private void StartCountdown() {
		rootUI.ShowNoFooter();
		rootUI.ShowNoHeader();
		rootUI.ShowNoOnboarding();
		rootUI.ShowRunCountdown(ShowRunUI);
	}
	
	private void ShowRunUI() {
		// A resumed stale backup runs without the header and footer.
		if (useBackup && isBackupOld) {
			rootUI.ShowNoFooter();
			rootUI.ShowNoHeader();
		} else {
			rootUI.ShowRunHeader();
			rootUI.ShowRunFooter(isRaiding);
		}
		rootUI.ShowNoOnboarding();
		map.PrepareRunVisuals();
	}

	#region observe the run state
	
	void HandleRunStart() {
	}
	
	void HandleRunEnd(RunSummaryModel run) {
		mapContainer.DisableAvatarArrow();
		QueueScreen(POST_RUN_ANIMATION, run);
	}
	
	void HandleRunSubmit(RunSummaryModel run) {
		main.SwitchMode<NormalRootController>();
	}

	/// <summary>
	/// A forgotten run returns to the raided empire when there is a target, otherwise to normal
	/// mode.
	/// </summary>
	void HandleRunForget(bool dueToCheating) {
		map.ClearRunVisuals();
		
		if (targetPlayer != null) {
			main.SwitchToOtherEmpire(targetPlayer);
		} else {
			main.SwitchMode<NormalRootController>();
		}
	}
	
	#endregion

}
