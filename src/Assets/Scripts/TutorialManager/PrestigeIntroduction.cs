/*
 * Tutorial step shown when the economy allows a prestige. Advisor text comes first; when it is
 * dismissed, the era popup opens with an arrow over its prestige button, and the step ends when
 * that popup closes. A static hook on EraPopupView clears the arrow once the prestige button is
 * clicked, and OnEnd clears both the hook and the arrow.
 */
namespace PRISAREN.Tutorial {
	public class PrestigeIntroduction : TutorialStep {
		public PrestigeIntroduction() {
		}

		public override int ID() => TutorialStepID.PRESTIGE;

		public override bool IsASAP() => true;
		public override void DefineDependencies() {
			this.AddDependency(TutorialStepID.ECONOMY_INTRODUCTION);
		}
		public override bool CanExecute() {
			return this.worldState.economy.CanPrestige();
		}

		public override void OnStart() {
			this.WaitForNoPopupOrLock<NormalRootController>(ExplainPrestige);
		}

		void ExplainPrestige() {
			ShowAdvisorText(
				true,
				"My liege, our empire has earned enough to advance to a new era! Our buildings will be dismantled for science, which makes every future run more profitable.",
				ShowEraPopup
			);
			AdvisorToFront();
		}

		void ShowEraPopup() {
			HideAdvisor();
			EraPopupView.TUTORIAL_onClickPrestigeButton = ClearPrestigeArrow;
			this.uiManager.popup.ShowPopup(store.eraPopup, (_, __) => {
				if (this.running) {
					this.End();
				}
			}, true);
			// The arrow is placed only if the era popup has already cached its prestige button
			// once ShowPopup returns.
			if (EraPopupView.CACHE_prestigeButton != null) {
				TutorialArrow.CreateTutorialArrow(EraPopupView.CACHE_prestigeButton.gameObject, UnityEngine.Vector2.up, 14, 1);
			}
		}

		void ClearPrestigeArrow() {
			if (EraPopupView.CACHE_prestigeButton != null) {
				TutorialArrow.ClearTutorialArrow(EraPopupView.CACHE_prestigeButton.gameObject);
			}
		}

		public override void OnEnd() {
			// The static hook is reset so that a later era popup does not call back into a
			// finished step.
			EraPopupView.TUTORIAL_onClickPrestigeButton = null;
			ClearPrestigeArrow();
			HideAdvisor();
		}
	}
}
