/*
 * Lets the player place or move one building described by a descriptor. OnStart switches the map
 * to placement, disables hex selection and shows the placement button. It also centres the camera
 * on the building's current hex, if there is one, and recentres after the first hold ends. OnEnd
 * unhooks the hold handler and re-enables selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaceBuildingRootController : RootUIController {

	private PlaceBuildingDescriptor placeDescriptor;
	private HexModel startHex = null;
	private System.Action onFinish;
	private System.Action onCancel;

	public PlaceBuildingRootController(PlaceBuildingDescriptor placeDescriptor) {
		this.placeDescriptor = placeDescriptor;
	}

	public override DisplayMode mode {
		get {
			return DisplayMode.PLACE_BUILDING;
		}
	}

	public override void OnStart() {
		base.OnStart();

		mapContainer.SwitchToPlaceBuilding(placeDescriptor.district, placeDescriptor.building);
		((PlaceBuildingMapController) mapContainer.controller).onFirstHoldEnd += HandleHoldEnd;
		stateManager.worldState.ShowOnlyCurrentEmpire();
		stateManager.uiState.DisableSelection();
		rootUI.ShowNoFooter();
		rootUI.ShowNoHeader();

		// The caller's callbacks are saved before the descriptor's are replaced with this
		// controller's wrappers. The wrappers call the saved ones and skip them when null.
		onFinish = placeDescriptor.onFinish;
		onCancel = placeDescriptor.onCancel;
		placeDescriptor.onFinish = HandleFinish;
		placeDescriptor.onCancel = HandleCancel;
		rootUI.ShowPlaceBuildingButton(placeDescriptor);

		// When no hex is found, the camera is not moved, either here or in HandleHoldEnd.
		startHex = stateManager.worldState.GetBuilding(placeDescriptor.district, placeDescriptor.building);
		if (startHex != null) {
			uiManager.CenterOnHex(startHex);
		}

		rootUI.ShowNormalGradient();
		rootUI.ShowOnboardingGradient();

		if (placeDescriptor.isMove) {
			Analytics.Track("Move", new System.Collections.Generic.Dictionary<string, object> { { "Building", Buildings.GetName(placeDescriptor.district, placeDescriptor.building) } });
		}
	}

	public override void OnEnd() {
		base.OnEnd();

		((PlaceBuildingMapController) mapContainer.controller).onFirstHoldEnd -= HandleHoldEnd;
		stateManager.uiState.EnableSelection();
	}

	public override void CancelScreen(Screen screen) {
	}

	public override void ExecuteScreen(Screen screen) {
	}

	private void HandleHoldEnd() {
		if (startHex != null) {
			uiManager.CenterOnHex(startHex);
		}
	}

	private void HandleFinish() {
		if (onFinish != null) {
			onFinish();
		}
	}
	
	private void HandleCancel() {
		if (onCancel != null) {
			onCancel();
		}
	}

}
