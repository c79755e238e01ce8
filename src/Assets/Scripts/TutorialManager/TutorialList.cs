/*
 * Supplies the tutorial steps per level and implements three of them. Each step chains its work
 * from OnStart through popup results, advisor OK callbacks and game events, and it finishes with
 * End. Level0 lists all the registered steps, and Level1 to Level6 return empty arrays.
 */
using System.Collections;
using System.Linq;
using UniRx;

namespace PRISAREN.Tutorial {
	/// <summary>
	/// Every call builds new step instances, so each Initialize gets steps with no leftover running
	/// state, dependencies or subscriptions.
	/// </summary>
	public class TutorialList : ITutorialStepList {
		public TutorialStep[] Level0() {
			return new TutorialStep[] {
				new GameIntroduction(),
				new EconomyIntroduction(),
				new CastleIntroduction(),
				new PreRunDirection(),
				new PostRunDirection(),
				new HeartIntroduction(),
				new PrestigeIntroduction(),
			};
		}
		public TutorialStep[] Level1() {
			return new TutorialStep[] {
			};
		}
		public TutorialStep[] Level2() {
			return new TutorialStep[] {
			};
		}
		public TutorialStep[] Level3() {
			return new TutorialStep[] {
			};
		}
		public TutorialStep[] Level4() {
			return new TutorialStep[] {
			};
		}
		public TutorialStep[] Level5() {
			return new TutorialStep[] {
			};
		}
		public TutorialStep[] Level6() {
			return new TutorialStep[] {
			};
		}
	}

	public class GameIntroduction : TutorialStep {
		/// <summary>
		/// Id returned by ShowPopup, kept so OnEnd can hide the welcome popup.
		/// </summary>
		int welcomePopupId;

		public GameIntroduction() {
		}

		public override int ID() => TutorialStepID.GAME_INTRODUCTION;

		public override bool IsASAP() => true;
		public override void OnStart() {
			// A player with more than one type-0 structure or an existing settlement has nothing
			// to learn here. End(true) records completion and skips OnEnd.
			if (this.worldState.economy.GetStructure(0).structureCount > 1 ||
				currentPlayer.HasSettlement()
			) {
				this.End(true);
				return;
			}

			this.main.SwitchMode<OnboardingRootController>();

			this.rootUI.ShowNoOnboarding();
			this.rootUI.ShowNoFooter();
			this.rootUI.ShowNoHeader();
			// After 0.6 s the map centres slightly off the player, 0.005 degrees north and east of
			// the reported location.
			this.DoAfterDelay(0.6f, () => {
				float lat = this.locationManager.lat;
				float lon = this.locationManager.lon;
				this.uiManager.CenterOnLatLon(lat + 0.005f, lon + 0.005f, true);
			});
			this.welcomePopupId = this.uiManager.popup.ShowPopup(store.FTUESlidePopup, (_, r) => {
				// The popup can close after the step has already ended; the callback then does
				// nothing.
				if (!this.running) {
					return;
				}
				Analytics.TrackFTUE("opening_screen_end");
				AskCenterOnLocation();
			}, true);
		}

		/// <summary>
		/// Shows a placement button for district 0, building 0 that cannot be cancelled; finishing
		/// the placement ends the step through OnFinishPlace. The advisor's OK leads on to
		/// ExplainHexes.
		/// </summary>
		void AskCenterOnLocation() {
			this.mapContainer.EnableAvatarHelper();
			this.rootUI.ShowPlaceBuildingButton(new PlaceBuildingDescriptor {
				district = 0,
				building = 0,
				canConfirmRightAway = false,
				canCancel = false,
				isMove = false,
				showTopIndication = false,
				onFinish = OnFinishPlace,
				onCancel = null
			});

			if (OnBoardingView.CACHE_locationGO != null) {
				TutorialArrow.CreateTutorialArrow(
					pointedGO: OnBoardingView.CACHE_locationGO,
					fromDirection: UnityEngine.Vector2.up,
					distance: 30,
					size: 1
				);
			}
			// The trailing numbers are passed to the advisor as minx, maxx, miny, maxy.
			ShowAdvisorText(true, "My liege, tap here to center on your location",
				ExplainHexes, 0.8f, 0, 0, 0.8f);
			AdvisorToFront();
		}

		void ExplainHexes() {
			Analytics.TrackFTUE("click_center_on_location");
			this.uiManager.CenterAndLockOnPlayer();
			if (OnBoardingView.CACHE_locationGO != null) {
				TutorialArrow.ClearTutorialArrow(OnBoardingView.CACHE_locationGO);
			}
			ShowAdvisorText(true, ABTest.Fetch(ABTest.HEX_EXPLANATION).GetString(), AskPlaceSettlement);
			AdvisorToFront();
		}

		/// <summary>
		/// The placement coroutine runs on MainManager.instance, not on the step, so ending the
		/// step does not stop it; it stops only once a settlement exists.
		/// </summary>
		void AskPlaceSettlement() {
			// Track.
			Analytics.TrackFTUE("ask_to_place_settlement");

			// Explain.
			ShowAdvisorText(true, "This looks like a great location for our settlement for now! Don't worry you can always move it later!");

			// Start moving to set the first spot.
			MainManager.instance.StartCoroutine(AutoPlaceSettlement());
		}

		/// <summary>
		/// Every 0.4 s until a settlement exists, converts the map centre to hex coordinates and
		/// places the settlement on the first placeable hex by Manhattan distance. For example,
		/// with the centre at (10,10), hex (12,9) scores 2+1 = 3. If no hex qualifies, it waits and
		/// retries.
		/// </summary>
		IEnumerator AutoPlaceSettlement() {
			while (!currentPlayer.HasSettlement()) {
				int x, y;
				UnityEngine.Vector2 lonLat = this.uiManager.GetCurrentLatLon();
				// The vector holds longitude in x and latitude in y, so the arguments are swapped
				// into lat, lon order.
				HexGridMath.LatLonToXY(lonLat.y, lonLat.x, out x, out y);

				// Find suitable hexes.
				var sortedMesh = this.stateManager.worldState.GetAllHexes().OrderBy(h =>
					UnityEngine.Mathf.Abs(h.x - x) + UnityEngine.Mathf.Abs(h.y - y)
				);
				foreach (HexModel h in sortedMesh) {
					if (this.stateManager.worldState.CanPlaceBuildingForCurrent(h, 0, 0, false) == NoPlacingReason.NONE) {
						this.stateManager.worldState.PlaceSettlementForCurrent(h.x, h.y, true);
						break;
					}
				}
				yield return new UnityEngine.WaitForSeconds(0.4f);
			}
		}

		void OnFinishPlace() {
			Analytics.TrackFTUE("place_settlement");
			// End() leaves immediateEnd false, so OnEnd runs and removes the avatar helper,
			// advisor and popup.
			this.End();
		}

		public override void OnEnd() {
			this.mapContainer.DisableAvatarHelper();
			HideAdvisor();
			this.uiManager.popup.HidePopup(welcomePopupId);
		}
	}

	public class EconomyIntroduction : TutorialStep {
		public EconomyIntroduction() {
		}

		public override int ID() => TutorialStepID.ECONOMY_INTRODUCTION;

		public override bool IsASAP() => true;
		/// <summary>
		/// Needs a settlement, so this step cannot start before the settlement has been placed.
		/// </summary>
		public override bool CanExecute() {
			return currentPlayer.HasSettlement();
		}

		/// <summary>
		/// Subscription to the type-0 structure count; it is disposed when the first structure
		/// appears or in OnEnd.
		/// </summary>
		System.IDisposable onUnlock;

		public override void OnStart() {
			// A player who already has at least one type-0 structure skips the step with
			// End(true).
			if (this.worldState.economy.GetStructure(0).structureCount >= 1) {
				this.End(true);
				return;
			}

			// RootUIController is the base constraint, so this waits only for locks and popups to
			// clear and a root controller to exist.
			this.WaitForNoPopupOrLock<RootUIController>(RequestBuyEncampment);
		}

		/// <summary>
		/// Seeds the starting empire and a chest, switches to normal mode and waits for the first
		/// hex selection.
		/// </summary>
		void RequestBuyEncampment() {
			this.worldState.AddCPInInitialEmpire(
				currentPlayer.settlementX,
				currentPlayer.settlementY,
				currentPlayer.userId
			);
			this.worldState.AddCP(currentPlayer.settlementX, currentPlayer.settlementY, 1, currentPlayer.userId);
			this.worldState.AddChestNearSettlement();

			this.main.SwitchMode<NormalRootController>();
			this.rootUI.ShowNormalFooter();

			if (HeaderView.CACHE_coinIndicatorPointer != null) {
				HeaderView.CACHE_coinIndicatorPointer.SetActive(true);
			}
			ShowAdvisorText(true, "Excellent! Now, let's build an encampment nearby for our hunters to work from.");

			this.rootUI.footerController.AddArrowOnLeftButton();

			this.stateManager.uiState.onHexSelect += OnOpenInspector;
		}

		void OnOpenInspector(HexModel a) {
			Analytics.TrackFTUE("open_district_menu_1");
			// Unhooks itself so the district menu introduction runs only on the first selection.
			this.stateManager.uiState.onHexSelect -= OnOpenInspector;
			if (HeaderView.CACHE_coinIndicatorPointer != null) {
				HeaderView.CACHE_coinIndicatorPointer.SetActive(false);
			}
			this.rootUI.footerController.RemoveArrowOnLeftButton();
			this.rootUI.hexInspectorController.AddArrowOnCard(0, true);

			// Placement stays in tutorial mode until the first structure exists.
			PlaceBuildingController.tutorialMode = true;
			ShowAdvisorText(
				true,
				"This is the districts menu, where you can build and customise your districts. You'll unlock more districts as your empire advances."
			);
			AdvisorToFront();
			currentPlayer.flags.canRun = true;
			this.stateManager.worldState.onPlaceBuilding += OnClickUnlockFirstStructure;
		}

		void OnClickUnlockFirstStructure(HexModel h) {
			Analytics.TrackFTUE("start_place_first_district");
			this.stateManager.worldState.onPlaceBuilding -= OnClickUnlockFirstStructure;
			this.rootUI.hexInspectorController.ClearArrowOnCard();
			TutorialButtonHelper.EnableAllButton();

			ShowAdvisorText(
				true,
				$"Tap on any of your owned (green) hexes to position your Hunter's Camp. When you're happy, tap \"Place Hunter's Camp\""
			);
			AdvisorToBack();
			// Fires only when the count is positive, i.e. when the first Hunter's Camp is placed.
			this.onUnlock = this.worldState.economy.GetStructure(0)
				.reactStructureCount
				.Where(c => c > 0)
				.Subscribe(_ => OnUnlockFirstStructure());
		}

		void OnUnlockFirstStructure() {
			Analytics.TrackFTUE("place_first_district_done");
			this.onUnlock.Dispose();
			this.onUnlock = null;
			PlaceBuildingController.tutorialMode = false;

			this.rootUI.hexInspectorController.AddArrowOnCard(1, 0, true);

			// The advisor text is not single-use, so each OK buys one hunter; buyOne makes the
			// first-hire event fire once. The step moves on when coins drop below the next cost,
			// e.g. 20 coins against a cost of 30.
			bool buyOne = false;
			ShowAdvisorText(
				false,
				$"Hunters (and all other workers) cost coins to hire, but earn you much more back when you go for a run.",
				() => {
					this.stateManager.worldState.BuyStructure(0, false, true);
					if (!buyOne) {
						buyOne = true;
						Analytics.TrackFTUE("hire_one_hunter");
					}

					Economy worldStateEconomy = this.stateManager.worldState.economy;
					if (worldStateEconomy.GetCoin() < worldStateEconomy.GetStructure(0).cost.Value) {
						Analytics.TrackFTUE("hire_all_hunter");
						this.OnBuyWorkers();
					}
				},
				0, 0.5f, 0, 0.65f
			);
			AdvisorToFront();
		}

		void OnBuyWorkers() {
			this.rootUI.hexInspectorController.ClearArrowOnCard();
			this.rootUI.hexInspectorController.AddArrowOnClose();

			// A TRAP_MENTION value of 0 selects the shorter text.
			bool skipTrapMention = ABTest.Fetch(ABTest.TRAP_MENTION).GetInt() == 0;
			string text = skipTrapMention
				? "Very good! Let's return to the map..."
				: "Very good! After your run you can unlock the Trap Makers and earn some bonus coins whilst you put your feet up!";

			ShowAdvisorText(
				true,
				text,
				() => {
					Analytics.TrackFTUE("automation_explained");
					this.stateManager.uiState.DeselectHex();
					this.End();
				},
				0.8f, 0, 0.2f, 0.2f
			);
			AdvisorToFront();
		}

		/// <summary>
		/// The step can end at any point in its chain, so every handler, the subscription and the
		/// arrows are removed here before the state is saved.
		/// </summary>
		public override void OnEnd() {
			this.stateManager.uiState.onHexSelect -= OnOpenInspector;
			this.stateManager.worldState.onPlaceBuilding -= OnClickUnlockFirstStructure;
			if (this.onUnlock != null) this.onUnlock.Dispose();
			HideAdvisor();
			this.rootUI.hexInspectorController.ClearArrowOnCard();
			this.rootUI.footerController.RemoveArrowOnLeftButton();
			this.stateManager.SaveToCache();
		}
	}

	public class PreRunDirection : TutorialStep {

		public PreRunDirection() {
		}

		public override int ID() => TutorialStepID.PRE_RUN_DIRECTION;
		public override bool IsASAP() => true;

		/// <summary>
		/// Starts only after ECONOMY_INTRODUCTION is flagged as complete.
		/// </summary>
		public override void DefineDependencies() {
			this.AddDependency(TutorialStepID.ECONOMY_INTRODUCTION);
		}
		public override void OnStart() {
			// Players who have already run, or who completed POST_RUN_DIRECTION, skip the step.
			if (currentPlayer.runCount > 0 || currentPlayer.flags.tutorialFlags.Contains(TutorialStepID.POST_RUN_DIRECTION)) {
				this.End(true);
				return;
			}
			this.WaitForNoPopupOrLock<NormalRootController>(ShowPreRunDirectionPopup);
		}

		void ShowPreRunDirectionPopup() {
			this.uiManager.popup.ShowPopup(store.preRunDirectionPopup, HandleExplanationEnd, true);
		}

		/// <summary>
		/// Popup results 0, 1 and 2 branch as shown. Any other result leaves the step running with
		/// nothing pending.
		/// </summary>
		void HandleExplanationEnd(PopupView a, int res) {
			switch (res) {
				case 0:
					ShowAdvisorText(true, ABTest.Fetch(ABTest.RUN_TUTORIAL_PROMPT).GetString(), End);
					break;
				case 1:
					RequestStartRun();
					break;
				case 2:
					RequestSetTimer();
					break;
			}
		}

		void RequestStartRun() {
			TutorialArrow.CreateTutorialArrow(FooterView.instance.mainButton.gameObject, UnityEngine.Vector2.up, 14, 2);
			ShowAdvisorText(true, ABTest.Fetch(ABTest.RUN_TUTORIAL_PROMPT).GetString(), End);
			AdvisorToFront();
		}
		/// <summary>
		/// After 0.1 s opens the timer popup; closing it with any result ends the step.
		/// </summary>
		void RequestSetTimer() {
			this.DoAfterDelay(0.1f, () =>
				this.uiManager.popup.ShowPopup(store.setTimerPopup, (_, __) => this.End(), true));
		}

		/// <summary>
		/// Clears the footer arrow whichever branch was taken.
		/// </summary>
		public override void OnEnd() {
			TutorialArrow.ClearTutorialArrow(FooterView.instance.mainButton.gameObject);
			HideAdvisor();
		}
	}
}
