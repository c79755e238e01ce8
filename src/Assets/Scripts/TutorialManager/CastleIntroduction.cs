/*
 * Tutorial step that runs after the economy introduction, once the economy can capture a castle.
 * It waits until no popup or lock is open on the normal screen, centers the map on the castle
 * nearest the player, and shows advisor text that ends the step.
 */
namespace PRISAREN.Tutorial {
	public class CastleIntroduction : TutorialStep {
		public CastleIntroduction() {
		}

		public override int ID() => TutorialStepID.CASTLE_INTRODUCTION;

		public override bool IsASAP() => true;
		public override void DefineDependencies() {
			this.AddDependency(TutorialStepID.ECONOMY_INTRODUCTION);
		}
		public override bool CanExecute() {
			return this.worldState.economy.CanCaptureCastle();
		}

		public override void OnStart() {
			this.WaitForNoPopupOrLock<NormalRootController>(ShowClosestCastle);
		}

		void ShowClosestCastle() {
			UnityEngine.Vector2 lonLat = this.uiManager.GetCurrentLatLon();
			// The vector holds (lon, lat), so latitude (y) is passed first. If no castle is found
			// the advisor still speaks, without moving the map.
			HexModel castleHex = this.worldState.FindClosestHexWithCastle(lonLat.y, lonLat.x);
			if (castleHex != null) {
				this.uiManager.CenterOnHex(castleHex);
			}

			ShowAdvisorText(
				true,
				"My liege, our empire is now strong enough to capture castles! Run through a castle's hex to claim it. Every castle we hold boosts the income of all our workers.",
				End
			);
			AdvisorToFront();
		}

		public override void OnEnd() {
			HideAdvisor();
		}
	}
}
