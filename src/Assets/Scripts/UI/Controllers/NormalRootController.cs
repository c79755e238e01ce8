/*
 * Drives the main map mode. OnStart sets up the map and chrome, subscribes to coin-rank changes,
 * starts a ten-second coroutine that keeps queuing a run-processing check, and queues four startup
 * screens in a fixed order. Each queued screen comes back through ExecuteScreen, which picks a
 * branch by name. A branch either shows a popup and calls FinishScreen from its callback, or
 * finishes at once when there is nothing to show. OnEnd stops the coroutine and disposes the
 * subscription, so a later OnStart begins from a clean state.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class NormalRootController : RootUIController {

	#region long-living screens
	
	/// <summary>
	/// Screen names that ExecuteScreen compares by string equality, so each value must stay
	/// distinct.
	/// </summary>
	private static string BACKUP_RUN = "BACKUP_RUN";
	private static string COIN_SINCE_LAST_SESSION = "COIN_SINCE_LAST_SESSION";
	private static string COIN_RANK_CHANGE = "COIN_RANK_CHANGE";
	private static string REQUEST_RATING = "REQUEST_RATING";
	private static string RUN_REQUIRE_PROCESSING = "RUN_REQUIRE_PROCESSING";
	private static string RELEASE_NOTES = "RELEASE_NOTES";

	#endregion

	protected NormalMapController map {
		get {
			return (NormalMapController) mapContainer.controller;
		}
	}
	
	public override DisplayMode mode {
		get {
			return DisplayMode.NORMAL;
		}
	}

	public override void OnStart() {
		base.OnStart();

		// Stopping any earlier routine first keeps a repeated OnStart from running two polling
		// loops at once.
		if (runsRoutine != null) {
			StopCoroutine(runsRoutine);
		}
		runsRoutine = CheckForRunsThatNeedProcessingRoutine();
		StartCoroutine(runsRoutine);
		// Cleared here so run-processing screens are acted on again after an earlier pass through
		// this mode set the flag.
		stopCheckingRuns = false;

		mapContainer.SwitchController<NormalMapController>();
		stateManager.worldState.RemoveNonCurrentPlayers();
		stateManager.worldState.ShowOnlyCurrentEmpire();
		rootUI.ShowNoOnboarding();
		rootUI.ShowNormalGradient();
		rootUI.ShowNormalHeader();
		rootUI.ShowNormalFooter();

		// The subscription is stored so that OnEnd can dispose it.
		coinRankDisposable = stateManager.worldState.economy.reactCoinRank
			.Subscribe(HandleCoinRankChange);

		// Queued in this order, so release notes come first and the rating request comes last.
		QueueScreen(RELEASE_NOTES);
		QueueScreen(COIN_SINCE_LAST_SESSION);
		QueueScreen(BACKUP_RUN);
		QueueScreen(REQUEST_RATING);
	}

	public override void OnEnd() {
		base.OnEnd();
		
		if (runsRoutine != null) {
			StopCoroutine(runsRoutine);
		}
		runsRoutine = null;

		if (coinRankDisposable != null) {
			coinRankDisposable.Dispose();
			coinRankDisposable = null;
		}
	}
	
	public override void ExecuteScreen(Screen screen) {

		// Both answers call FinishScreen: "no" clears the backup, and "yes" resumes the run
		// through SwitchToRun. With no backup the screen finishes at once.
		if (screen.name == BACKUP_RUN) {
			if (stateManager.runState.hasBackup) {
				uiManager.popup.ShowGenericPopup(GenericPopupModel.Base, "back up run",
					stateManager.runState.isBackupOld ? "The app closed before you submitted your last run.\ndo you wish to submit it?" : "You did not manage to finish your previous run.\ndo you wish to complete it?",
					"no", "yes", () => {
						stateManager.runState.ClearRunBackup();
						FinishScreen(screen);
					}, () => {
						uiManager.SwitchToRun(true, false);
						FinishScreen(screen);
					});
			} else {
				FinishScreen(screen);
			}
		} else if (screen.name == COIN_SINCE_LAST_SESSION) {
			var economy = stateManager.worldState.economy;
			// A player still at the starting coin amount has nothing to report, so the popup is
			// marked as shown.
			if (economy.GetCoin() == economy.economyInfo.startCoins) {
				shownCoinWonThisSession = true;
			}
			// The flag is static, so it survives mode switches, and returning to this mode later
			// skips the popup.
			if (shownCoinWonThisSession) {
				FinishScreen(screen);
				return;
			}
			var diff = economy.CoinSinceLastSession(clockManager.totalMilliseconds);
			var total = economy.GetLifetimeCoin();
			// Integer division by coinBaseValue gives 0 whenever diff is below one base unit, so
			// gains that small show no popup.
			if (diff / BigInteger.coinBaseValue == 0) {
				shownCoinWonThisSession = true;
				FinishScreen(screen);
				return;
			}
			// Passes the earlier lifetime total (lifetime minus the gain) and the gain. Only a
			// result of 0 finishes the screen from this callback.
			CoinSinceAwayPopup.ShowCoinSinceAwayPopup(total - diff, economy.GetCoinRequirementToPrestige(), diff, res => {
				shownCoinWonThisSession = true;
				if (res == 0) {
					FinishScreen(screen);
				}
			});
		} else if (screen.name == COIN_RANK_CHANGE) {
			stateManager.uiState.DeselectHex();
			// The data is the rank that HandleCoinRankChange queued with the screen.
			var newCoinRank = (int) screen.data;
			NewCoinPopupView.coinRank = newCoinRank;
			uiManager.popup.ShowPopup(store.newCoinPopup, (view, res) => {
				rootUI.UpdateCoinRank(newCoinRank);
				// The displayed rank is updated first, and the screen finishes 0.1 s later.
				DoAfterDelay(0.1f, () => {
					FinishScreen(screen);
				});
			});
		} else if (screen.name == REQUEST_RATING) {
			var currentEra = stateManager.worldState.economy.era.Value.rank;
			// Asks for a rating only outside a login session, past the castle era, and when the
			// rating popup has not been shown before.
			if (!StateManager.IsLoginSession && currentEra > GameDesign.design.economy.castleEra && !PleaseRatePopupController.HasAlreadyBeenShown()) {
				uiManager.popup.ShowPopup(store.pleaseRatePopup, (_, __) => {
					FinishScreen(screen);
				});
			} else {
				FinishScreen(screen);	
			}
		} else if (screen.name == RUN_REQUIRE_PROCESSING) {
			// With no player, checks already stopped, no pending external runs or no hearts left,
			// the screen simply finishes.
			if (currentPlayer == null || stopCheckingRuns || currentPlayer.externalRuns.Count == 0 || currentPlayer.heart == 0) {
				FinishScreen(screen);
				return;
			}
			
			// Set before the popup, so checks queued later by the coroutine finish at once. This
			// path calls no FinishScreen; the popup's ok switches to run processing instead.
			stopCheckingRuns = true;

			// Takes the oldest pending run, removes it from the list and spends one heart before
			// the popup appears.
			var runToProcess = currentPlayer.externalRuns[0];
			currentPlayer.externalRuns.RemoveAt(0);
			stateManager.worldState.ConsumeHeart();
			uiManager.popup.ShowGenericPopup(GenericPopupModel.Base, "Strava run", "You have a run to process my liege.", "ok", () => {
				main.SwitchToRunProcess(runToProcess);
			}, false);
		} else if (screen.name == RELEASE_NOTES) {
			var releaseNotes = new ReleaseNotes();
			releaseNotes.ShowReleaseNotes(currentPlayer, uiManager.popup, () => {
				FinishScreen(screen);
			});
		}
		
	}

	/// <summary>
	/// No screen here holds anything that needs undoing on cancel.
	/// </summary>
	public override void CancelScreen(Screen screen) {
	}

	#region observe

	/// <summary>
	/// Ranks equal to the displayed one are ignored. A displayed value of -1 means nothing is shown
	/// yet, so the rank is initialised. A numerically lower rank updates quietly; a higher one
	/// queues the popup, e.g. displayed 3 and new 5 queues it, while new 2 updates directly.
	/// </summary>
	private void HandleCoinRankChange(int coinRank) {
		if (coinRank != rootUI.currentDisplayedCoinRank && currentPlayer != null) {
			if (rootUI.currentDisplayedCoinRank == -1) {
				rootUI.InitializeCoinRank(coinRank);
			} else if (rootUI.currentDisplayedCoinRank > coinRank) {
				rootUI.UpdateCoinRank(coinRank);
			} else {
				QueueScreen(COIN_RANK_CHANGE, coinRank);
			}
		}
	}
	
	/// <summary>
	/// Loops forever and first queues after 10 s. Only StopCoroutine in OnStart or OnEnd ends it.
	/// </summary>
	private IEnumerator CheckForRunsThatNeedProcessingRoutine() {
		while (true) {
			yield return new WaitForSeconds(10f);
			QueueScreen(RUN_REQUIRE_PROCESSING);
		}
	}

	#endregion

	#region external facing
	
	/// <summary>
	/// Static, so it is shared by every instance and lasts for the whole process.
	/// </summary>
	public static bool shownCoinWonThisSession;
	private IDisposable coinRankDisposable;
	private IEnumerator runsRoutine;
	/// <summary>
	/// Set once a run is handed to processing, and reset on each OnStart.
	/// </summary>
	private bool stopCheckingRuns;

	#endregion
	
}
