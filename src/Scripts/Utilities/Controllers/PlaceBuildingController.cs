/*
 * Drives the on-screen flow for placing or moving a building. A descriptor gives the target
 * building, options and completion callbacks, and the controller builds an onboarding view from
 * them. It listens to world state events for successful and failed placements, which switch the
 * confirm button and the hint text. Confirm calls onFinish, and cancel puts a moved building back
 * before calling onCancel. Destroy must be called afterwards to drop the event subscriptions and
 * the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaceBuildingDescriptor {
    public int district;
    public int building;

    /// <summary>
    /// If true then we show the button and indication but allow confirmation right away
    /// </summary>
    public bool canConfirmRightAway;
    public bool canCancel;
    public bool isMove;
    public bool showTopIndication;

    /// <summary>
    /// Called when confirm is clicked
    /// </summary>
    public System.Action onFinish;

    /// <summary>
    /// Called when cancel is clicked
    /// </summary>
    public System.Action onCancel;

    /// <summary>
    /// Validates that block descriptor is configured correctly.
    /// This prevents mistakes down the line.
    /// </summary>
    public bool Validate() {
        // Rules checked in order: onFinish is required, and canCancel must be true exactly when
        // onCancel is set. A move that cannot be cancelled is still accepted, with only a warning.
        if (onFinish == null) {
            Debug.LogError("[PlaceBuildingDescriptor] onFinish can't be null");
            return false;
        }
        if (canCancel != (onCancel != null)) {
            Debug.LogError("[PlaceBuildingDescriptor] If canCancel then onCancel != null");
            return false;
        }
        
        if (isMove && !canCancel) {
            Debug.LogWarning("[PlaceBuildingDescriptor] Can't cancel move");
        }
        
        return true;
    }
}

public class PlaceBuildingController : RAEObject {
    /// <summary>
    /// While set, the cancel button and top indication stay hidden whatever the descriptor asks
    /// for.
    /// </summary>
    public static bool tutorialMode; 

    private PlaceBuildingDescriptor desc;
    private int startX;
    private int startY;
    private OnBoardingView view;
    private string buildingName;

    /// <summary>
    /// Called with the parent object and a descriptor whose completion callbacks are invoked.
    /// </summary>
    public PlaceBuildingController(GameObject parent, PlaceBuildingDescriptor descriptor) {
        desc = descriptor;

        // If invalid something went wrong, just end the descriptor
        if (!desc.Validate()) {
            // An invalid descriptor still gets one callback, so its caller is not left waiting. No
            // view is created and no events are subscribed in that case, which is why Destroy
            // checks view for null.
            if (desc.onCancel != null) {
                desc.onCancel();
            } else if (desc.onFinish != null) {
                desc.onFinish();
            }
            return;
        }

        // Instantiate the prefab
        var instance = GameObject.Instantiate(PrefabStore.store.onboarding);
        instance.transform.SetParent(parent.transform, false);

        view = instance.GetComponent<OnBoardingView>();

        // Configure the view
        view.Initialize();
        view.Show(true);
        // Cancel is offered only if the descriptor allows it and tutorial mode is off.
        view.ShowCancelButton(desc.canCancel && !tutorialMode);

        buildingName = Buildings.GetName(desc.district, desc.building);
        if (desc.isMove) {
            view.SetButtonText("Tap to move "+buildingName);
        } else {
            view.SetButtonText("Tap to place "+buildingName);
        }

        if(desc.district == 0 && desc.building == 0 && !desc.isMove) {
            view.HideMainButton();
        }

        // Both confirm buttons start disabled and are enabled only by a successful placement
        // event.
        view.doneButton.interactable = false;
        view.largeDoneButton.interactable = false;

        if (desc.canConfirmRightAway) {
            // Acts as if a placement had already succeeded, enabling confirmation at once. It runs
            // before the event handlers are attached, so only the view changes.
            HandlePlaceBuilding(null);
        }
        if (desc.showTopIndication && !tutorialMode) {
            view.ShowTopIndication();
        } else {
            view.HideTopIndication();
        }

        // Attach internal handlers
        view.onDoneClick += HandleFinishOnBoarding;
        view.onCancelClick += HandleCancel;
        stateManager.worldState.onPlaceStronghold += HandlePlaceStronghold;
        stateManager.worldState.onFailedToPlaceStronghold += HandleFailedToPlaceStronghold;
        stateManager.worldState.onPlaceBuilding += HandlePlaceBuilding;
        stateManager.worldState.onFailedToPlaceBuilding += HandleFailedToPlaceBuilding;

        // Remember the start position when moving an existing building
        startX = -1;
        var building = stateManager.worldState.GetBuilding(desc.district, desc.building);
        if (building != null && desc.isMove) {
            startX = building.x;
            startY = building.y;
        }
    }

    /// <summary>
    /// Called when completely done with the navigation shizzle
    /// </summary>
    public void Destroy() {
        // Removing handlers that were never added has no effect, so this also works after the
        // invalid-descriptor path.
        stateManager.worldState.onPlaceStronghold -= HandlePlaceStronghold;
        stateManager.worldState.onFailedToPlaceStronghold -= HandleFailedToPlaceStronghold;
        stateManager.worldState.onPlaceBuilding -= HandlePlaceBuilding;
        stateManager.worldState.onFailedToPlaceBuilding -= HandleFailedToPlaceBuilding;
        if (view != null) {
            GameObject.Destroy(view.gameObject);
        }
    }

    /// <summary>
    /// Called when user has clicked confirm, and a stronghold/building is placed
    /// </summary>
    private void HandleFinishOnBoarding() {
        // A confirm click is ignored until the current player has a settlement.
        if (currentPlayer.HasSettlement()) {
            desc.onFinish();
        }
    }

    /// <summary>
    /// Called when user has clicked cancel, restores previous position and calls onCancel on descriptor
    /// </summary>
    private void HandleCancel() {
        // Only a moved building is put back, and only when it actually left its start hex; a new
        // placement is not undone here.
        if (startX != -1) {
            var building = stateManager.worldState.GetBuilding(desc.district, desc.building);
            if (building.x != startX || building.y != startY) {
                stateManager.worldState.PlaceBuildingForCurrent(startX, startY, desc.district, desc.building);
            }
        }
        desc.onCancel();
    }

    private void HandlePlaceStronghold() {
        uiManager.CenterOnStronghold();
        view.doneButton.interactable = true;
        view.largeDoneButton.interactable = true;
        view.SetButtonText(desc.isMove ? "Confirm new location" : "Confirm position");
        view.HideIndication();
    }

    private void HandleFailedToPlaceStronghold(NoPlacingReason reason, int x, int y) {
        switch (reason) {
            case NoPlacingReason.WATER: view.SetIndicationText("CAN'T PLACE ON WATER"); break;
            case NoPlacingReason.NO_OWNERSHIP: view.SetIndicationText("YOU NEED TO OWN THE HEX"); break;
            case NoPlacingReason.CASTLE: view.SetIndicationText("CAN'T PLACE ON A CASTLE"); break;
            case NoPlacingReason.SETTLEMENT_NEEDS_SPACE: view.SetIndicationText("CAN'T PLACE HERE"); break;
            // Leaves the current hint unchanged; the x and y arguments are not used.
            case NoPlacingReason.CURRENT_LOCATION: break;
            default: view.SetIndicationText("CAN'T PLACE HERE"); break;
        }
    }

    private void HandlePlaceBuilding(HexModel hex) {
        // Shown again here because the constructor hides the main button for district 0, building
        // 0 when not moving.
        view.ShowMainButton();
        view.doneButton.interactable = true;
        view.largeDoneButton.interactable = true;
        view.SetButtonText(desc.isMove ? "Confirm new location" : "Place " + buildingName);
        view.HideIndication();
    }

    /// <summary>
    /// Uses the same hint texts as the stronghold case, so both failure paths read the same to the
    /// player.
    /// </summary>
    private void HandleFailedToPlaceBuilding(NoPlacingReason reason) {
        switch (reason) {
            case NoPlacingReason.WATER: view.SetIndicationText("CAN'T PLACE ON WATER"); break;
            case NoPlacingReason.NO_OWNERSHIP: view.SetIndicationText("YOU NEED TO OWN THE HEX"); break;
            case NoPlacingReason.CASTLE: view.SetIndicationText("CAN'T PLACE ON A CASTLE"); break;
            case NoPlacingReason.SETTLEMENT_NEEDS_SPACE: view.SetIndicationText("CAN'T PLACE HERE"); break;
            case NoPlacingReason.CURRENT_LOCATION: break;
            default: view.SetIndicationText("CAN'T PLACE HERE"); break;
        }
    }

}
