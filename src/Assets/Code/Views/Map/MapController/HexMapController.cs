/*
 * Base class for map interaction modes that HexMapContainer swaps in and out. Subclasses decide
 * what taps, indicator taps and holds do. The base class supplies shared behaviour: creating hex
 * views for incoming models, deselecting on drag, raising the selected hex and bobbing hexes when
 * buildings are placed or removed. Calls must follow the order _Inject, then OnStart, then OnEnd,
 * so the view exists before handlers run and the subscriptions are removed when the mode ends.
 */
using UnityEngine;

public abstract class HexMapController : RAEObject {
    private HexMapContainer hexMapContainer;
    protected HexMapView hexMapView;
    public abstract void HandleHexTap(HexModel hexModel, HexView view);
    public abstract void HandleMapIndicatorTap(HexModel hexModel, HexView view);
    public abstract void HandleHold(int x, int y);
    public abstract void HandleHoldEnd();

    protected HexMapController() { }

    /// <summary>
    /// Called by the container right after construction, before OnStart, since the handlers read
    /// hexMapView.
    /// </summary>
    public void _Inject(HexMapView view, HexMapContainer container) {
        this.hexMapView = view;
        this.hexMapContainer = container;
    }

    /// <summary>
    /// Each subscription here is matched by a removal in OnEnd. Overrides must call base in both,
    /// or handlers stay attached after the mode ends.
    /// </summary>
    public virtual void OnStart() {
        stateManager.worldState.onPlaceBuilding += HandlePlaceBuilding;
        stateManager.worldState.onRemoveBuilding += HandleRemoveBuilding;
        stateManager.uiState.onHexSelect += HandleHexSelect;
        stateManager.uiState.onHexDeselect += HandleHexDeselect;
    }

    public virtual void OnEnd() {
        stateManager.worldState.onPlaceBuilding -= HandlePlaceBuilding;
        stateManager.worldState.onRemoveBuilding -= HandleRemoveBuilding;
        stateManager.uiState.onHexSelect -= HandleHexSelect;
        stateManager.uiState.onHexDeselect -= HandleHexDeselect;
    }

    /// <summary>
    /// Reuses the existing view for the hex's position, or creates one, so repeated model updates
    /// never create duplicate views.
    /// </summary>
    public virtual HexView HexFromModel(HexModel hexModel) {
        HexView view = hexMapView.HexViewAtIndex(hexModel.x, hexModel.y);
        if (view == null) {
            return hexMapView.AddHex(hexModel);
        }
        return view;
    }

    public virtual void Update() {

    }

    public virtual void HandleDrag() {
        // The static flag is set before deselecting so the deselect path can tell it was caused by
        // a drag.
        if (stateManager.uiState.selectedHex != null) {
            HexMapView.DESELECT_THROUGH_DRAG = true;
            stateManager.uiState.DeselectHex();
        }
    }

    protected virtual void HandlePlaceBuilding(HexModel hex) {
        HexView view = hexMapView.HexViewAtIndex(hex.x, hex.y);
        if (view != null) {
            view.BobAndReset(false);
        }
    }

    protected virtual void HandleRemoveBuilding(HexModel hex) {
        HexView view = hexMapView.HexViewAtIndex(hex.x, hex.y);
        if (view != null) {
            view.BobAndReset(false);
        }
    }

    protected void ActivatePlayerFollowing() {
        hexMapContainer.ActivatePlayerFollowing();
    }

    protected void DeactivatePlayerFollowing() {
        hexMapContainer.DeactivatePlayerFollowing();
    }

    protected void StartAvatarTrack() {
        hexMapContainer.StartAvatarTrack();
    }

    protected void StopAvatarTrack() {
        hexMapContainer.StopAvatarTrack();
    }

    protected void PositionAvatar(float lat, float lon) {
        hexMapContainer.PositionAvatar(lat, lon);
    }

    /// <summary>
    /// Toggles selection: tapping the selected hex again deselects it, and tapping any other hex
    /// selects it instead.
    /// </summary>
    protected void TryTapSelection(HexModel hexModel, HexView view) {
        HexModel current = stateManager.uiState.selectedHex;
        if (current != null && current.x == hexModel.x && current.y == hexModel.y) {
            stateManager.uiState.DeselectHex();
        } else {
            stateManager.uiState.SelectHex(hexModel.x, hexModel.y);
        }
    }

    /// <summary>
    /// Centers on the hex even when its view is not loaded. This also turns off player following.
    /// persistent is set on the view so it stays raised.
    /// </summary>
    protected virtual void HandleHexSelect(HexModel hex) {
        HexView view = hexMapView.HexViewAtIndex(hex.x, hex.y);
        hexMapContainer.CenterOnHex(hex);
        if (view != null) {
            view.persistent = true;
            view.SwitchUpBig();
        }
    }

    protected virtual void HandleHexDeselect(HexModel hex) {
        HexView view = hexMapView.HexViewAtIndex(hex.x, hex.y);
        if (view != null) {
            view.persistent = false;
            view.SwitchDown();
        }
    }
}
