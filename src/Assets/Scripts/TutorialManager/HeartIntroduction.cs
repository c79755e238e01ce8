/*
 * Tutorial step after the post-run direction. Once a heart has been spent after at least two runs,
 * it waits for a clear normal screen, shows the heart explanation popup, and ends when that popup
 * closes.
 */
namespace PRISAREN.Tutorial {
	public class HeartIntroduction : TutorialStep {
		public HeartIntroduction() {
		}

		public override int ID() => TutorialStepID.HEART_INTRODUCTION;

		public override bool IsASAP() => true;
		public override void DefineDependencies() {
			this.AddDependency(TutorialStepID.POST_RUN_DIRECTION);
		}
		// Hearts show in the header from the second run, once one has been spent.
		public override bool CanExecute() {
			return currentPlayer.runCount >= 2 && currentPlayer.heart < GameDesign.design.maxHeart;
		}

		public override void OnStart() {
			this.WaitForNoPopupOrLock<NormalRootController>(ShowHeartExplanation);
		}

		void ShowHeartExplanation() {
			this.uiManager.popup.ShowPopup(store.heartExplanationPopup, (_, __) => {
				// End is called only if the step is still running when the popup closes.
				if (this.running) {
					this.End();
				}
			}, true);
		}

		public override void OnEnd() {
		}
	}
}
