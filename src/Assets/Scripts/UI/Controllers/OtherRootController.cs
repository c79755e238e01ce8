/*
 * Shows another player's empire next to the current one. The constructor fixes that player (its
 * setter is private), and OnStart switches the map, header, footer and gradient to the
 * other-empire views. No screens are handled.
 */
using UnityEngine;
using UnityEngine.UI;

public class OtherRootController : RootUIController {

	public OtherRootController(PlayerModel other) {
		this.otherPlayer = other;
	}
	
	public PlayerModel otherPlayer { get; private set; }
	
	protected NormalMapController map {
		get {
			return (NormalMapController) mapContainer.controller;
		}
	}
	
	public override DisplayMode mode {
		get {
			return DisplayMode.OTHER_EMPIRE;
		}
	}

	public override void OnStart() {
		base.OnStart();

		stateManager.worldState.ShowOnlyCurrentAndOtherEmpire(otherPlayer);
		mapContainer.SwitchToOther(otherPlayer);
		rootUI.ShowOtherEmpireHeader(otherPlayer);
		rootUI.ShowOtherEmpireFooter();
		rootUI.ShowNoOnboarding();
		rootUI.ShowOtherEmpireGradient();
	}

	public override void OnEnd() {
		base.OnEnd();
	}

	public override void ExecuteScreen(Screen screen) {
	}

	public override void CancelScreen(Screen screen) {
	}

}
