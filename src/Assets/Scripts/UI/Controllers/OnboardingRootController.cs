/*
 * Runs first-time placement: header, footer and gradient are hidden, and a castle placement button
 * is shown that can't be cancelled. Finishing it adds missing buildings and switches to normal
 * mode. A player who already has a settlement gets a logged error and a switch to normal mode
 * after 0.1 s. When the economy shows stronghold structures or an era above 0, running is enabled
 * and an advisor message is shown; OnEnd uses its id to hide it.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnboardingRootController : RootUIController {

	protected OnboardingMapController map {
		get {
			return (OnboardingMapController) mapContainer.controller;
		}
	}

	public override DisplayMode mode {
		get {
			return DisplayMode.ONBOARDING;
		}
	}

	public override void OnStart() {
		base.OnStart();

		mapContainer.SwitchController<OnboardingMapController>();
		stateManager.worldState.RemoveNonCurrentPlayers();
		stateManager.worldState.ShowOnlyCurrentEmpire();
		rootUI.ShowNoFooter();
		rootUI.ShowNoHeader();
		rootUI.ClearGradient();
		
		if (currentPlayer != null && currentPlayer.HasSettlement()) {
			Debug.LogError("[OnboardingRootController] Shouldn't happen!");
			DoAfterDelay(0.1f, main.SwitchMode<NormalRootController>);
		} else {
			rootUI.ShowPlaceBuildingButton(new PlaceBuildingDescriptor() {
				district = Districts.Stronghold,
				building = StrongholdBuildings.CASTLE,
				canConfirmRightAway = false,
				canCancel = false,
				isMove = false,
				showTopIndication = false,
				onFinish = () => {
					stateManager.worldState.AddMissingBuildings();
					main.SwitchMode<NormalRootController>();
				},
				onCancel = null
			});
		}
		
		rootUI.advisorController.Hide();
		var economy = stateManager.worldState.economy;
		if (economy.GetStructure(Districts.Stronghold).structureCount > 0 || economy.GetEraRank() > 0) {
			currentPlayer.flags.canRun = true;
			advisorId = rootUI.advisorController.ShowWithText(true, "You will now be able to see your buildings on the map. Unfortunately, we \"lost\" your empire. Please place your settlement again.");
		}
	}

	public override void OnEnd() {
		base.OnEnd();

		rootUI.ShowNoOnboardingGradient();
		rootUI.advisorController.Hide(advisorId);
	}

	public override void ExecuteScreen(Screen screen) {
		
	}

	public override void CancelScreen(Screen screen) {
	}

	/// <summary>
	/// Stays -1 unless OnStart shows the advisor message.
	/// </summary>
	private int advisorId = -1;

}
