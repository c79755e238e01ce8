/*
 * Tutorial step after the first run. The advisor asks the player to hire workers, an arrow points
 * at the footer's left button, and the step ends on the first hex selection.
 */
namespace PRISAREN.Tutorial {
	public class PostRunDirection : TutorialStep {
		public PostRunDirection() {
		}

		public override int ID() => TutorialStepID.POST_RUN_DIRECTION;

		public override bool IsASAP() => true;
		public override void DefineDependencies() {
			this.AddDependency(TutorialStepID.ECONOMY_INTRODUCTION);
		}
		public override bool CanExecute() {
			return currentPlayer.runCount > 0;
		}

		public override void OnStart() {
			this.WaitForNoPopupOrLock<NormalRootController>(RequestHireWorkers);
		}

		void RequestHireWorkers() {
			ShowAdvisorText(true, "Well run, my liege! Every hex you ran through paid us coins. Let's hire more workers so your next run earns even more.");
			AdvisorToFront();

			this.rootUI.footerController.AddArrowOnLeftButton();
			// Selecting any hex ends the step; the handler removes itself before calling End.
			this.stateManager.uiState.onHexSelect += OnOpenInspector;
		}

		void OnOpenInspector(HexModel hex) {
			// The handler is also removed in OnEnd, so it comes off whether the step ends by a
			// selection or otherwise; removing a handler that is not attached does nothing.
			this.stateManager.uiState.onHexSelect -= OnOpenInspector;
			this.End();
		}

		public override void OnEnd() {
			this.stateManager.uiState.onHexSelect -= OnOpenInspector;
			this.rootUI.footerController.RemoveArrowOnLeftButton();
			HideAdvisor();
		}
	}
}
