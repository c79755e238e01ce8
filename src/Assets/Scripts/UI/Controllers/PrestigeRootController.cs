/*
 * Plays the prestige sequence. OnStart narrows the map to the current empire, starts a camera
 * shake and hands the extra-angel value to the prestige popup. After 1 s the destruction step
 * ripples the map at the settlement and calls Prestige on the world state. After 2 s more the
 * prestige popup appears, and closing it returns to normal mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrestigeRootController : RootUIController {

	private EraInfo currentEra;
	private EraInfo nextEra;

	public override DisplayMode mode {
		get {
			return DisplayMode.PRESTIGE;
		}
	}
	
	public override void OnStart() {
		base.OnStart();
		
		mapContainer.SwitchController<DefaultMapController>();
		stateManager.worldState.RemoveNonCurrentPlayers();
		stateManager.worldState.ShowOnlyCurrentEmpire();
		stateManager.uiState.DeselectHex();
		rootUI.ShowNoOnboarding();
		rootUI.ShowNoFooter();
		rootUI.ShowNoHeader();

		currentEra = stateManager.worldState.economy.GetEra();
		nextEra = GameDesign.design.economy.GetNextEra(currentEra.id);
		// With no later era, the current era is used, so nextEra is never null.
		if (nextEra == null) {
			nextEra = currentEra;
		}
		uiManager.StartCameraShake();
		PrestigePopupView.scienceWon = stateManager.worldState.economy.extraAngels.Value;
		DoAfterDelay(1f, () => {
			Screen3_Destruction();
		});
		uiManager.CenterOnStronghold();
	}

	public override void OnEnd() {
		base.OnEnd();
		uiManager.EndCameraShake();
	}

	public override void CancelScreen(Screen screen) {
	}

	public override void ExecuteScreen(Screen screen) {
	}

	private void Screen3_Destruction() {
		uiManager.EndCameraShake();
		uiManager.OnceCameraShake();
		mapContainer.Ripple(currentPlayer.settlementX, currentPlayer.settlementY);
		
		stateManager.worldState.Prestige();
		DoAfterDelay(2f, Screen4_Baldric);
	}

	private void Screen4_Baldric() {
		uiManager.popup.ShowPopup(store.prestigePopup, (_, __) => {
			main.SwitchMode<NormalRootController>();
		});
	}

}
