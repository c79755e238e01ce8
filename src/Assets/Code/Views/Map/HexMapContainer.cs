/*
 * Connects the hex map view, the player's avatar and world-state events to whichever map
 * controller is active. The constructor builds the view with this object as its delegate, places
 * the avatar at the device location and subscribes to world-state events. It then starts a
 * NormalMapController. Taps, holds, drags and incoming hexes from the view or world state are
 * forwarded to the current controller. The Switch methods replace that controller, and Update
 * follows the player's position and heading each call before letting the controller update.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Owns the HexMapView and AvatarView it creates, and stores the last requested viewport in hex
/// index space for other code to read.
/// </summary>
public class HexMapContainer : RAEObject, HexMapViewDelegate {
    private HexMapView hexMapView;
    /// <summary>
    /// When true, every Update recenters and locks the map on the player; explicit centering calls
    /// and drags clear it.
    /// </summary>
    private bool trackPlayer = false;
    private AvatarView avatarView;

    /// <summary>
    /// Last position passed to the avatar, so SetPosition runs only when the location has changed.
    /// </summary>
    private float lastLat = 0;
    private float lastLon = 0;

    private int _lastViewportMinX;

    public HexMapContainer() {
        // The view must be initialized with this container before anything else touches it,
        // because its tap, drag and bounds callbacks come back here through HexMapViewDelegate.
        this.hexMapView = new GameObject().AddComponent<HexMapView>();
        this.hexMapView.name = "Map";
        this.hexMapView.Initialize(this);
        avatarView = this.hexMapView.AddAvatar(locationManager.lat, locationManager.lon);
        DisableAvatarArrow();
        // The container stays subscribed to these events, while per-mode events are subscribed by
        // each controller between OnStart and OnEnd.
        stateManager.worldState.onHex += HexFromModel;
        stateManager.onResetPlayer += HandleLogin;
        stateManager.worldState.onHexReset += HandleResetHexes;
        stateManager.worldState.onCPChange += HexOwnershipChanged;
        stateManager.worldState.onMainBump += HandleMainBump;
        // Runs last, so the first controller sees a fully built view and avatar.
        SwitchController<NormalMapController>();
    }

    public HexMapController controller { get; private set; }
    
    /// <summary>
    /// Does nothing if the current controller is already of type X. Otherwise it calls OnEnd on the
    /// old controller first, so its event handlers are removed before the new one subscribes and
    /// only one controller reacts to state changes. _Inject must come before OnStart because
    /// OnStart and the handlers use the view.
    /// </summary>
    public void SwitchController<X>() where X: HexMapController, new() {
        if (controller == null || !(controller is X)) {
            if (controller != null) {
                controller.OnEnd();
                controller = null;
            }
            controller = new X();
            controller._Inject(hexMapView, this);
            controller.OnStart();
        }
    }
    /// <summary>
    /// Unlike the generic switch, this also replaces an OtherEmpireMapController that is showing a
    /// different player, so moving from one empire to another restarts the controller.
    /// </summary>
    public void SwitchToOther(PlayerModel player) {
        if (controller == null || !(controller is OtherEmpireMapController) || (controller as OtherEmpireMapController).otherPlayer != player) {
            if (controller != null) {
                controller.OnEnd();
                controller = null;
            }
            controller = new OtherEmpireMapController(player);
            controller._Inject(hexMapView, this);
            controller.OnStart();
        }
    }
    public void SwitchToRun() {
        if (controller == null || !(controller is RunMapController)) {
            if (controller != null) {
                controller.OnEnd();
                controller = null;
            }
            controller = new RunMapController();
            controller._Inject(hexMapView, this);
            controller.OnStart();
        }
    }
    /// <summary>
    /// If a PlaceBuildingMapController is already active, it is kept with its existing district and
    /// building.
    /// </summary>
    public void SwitchToPlaceBuilding(int district, int building) {
        if (controller == null || !(controller is PlaceBuildingMapController)) {
            if (controller != null) {
                controller.OnEnd();
                controller = null;
            }
            controller = new PlaceBuildingMapController(district, building);
            controller._Inject(hexMapView, this);
            controller.OnStart();
        }
    }

    public void Update() {
        float newLat = locationManager.lat;
        float newLon = locationManager.lon;
        // Tracking recenters the map on every call with the current location, so any map movement
        // done elsewhere is overridden until following is turned off.
        if (trackPlayer) {
            hexMapView.CenterAndLockOnPlayer(newLat, newLon, true);
        }
        if (_avatarTrackPosition) {
            // Heading is applied on every call while tracking, but position only when lat or lon
            // differs from the last value applied.
            avatarView.DirectArrow(locationManager.heading);
            if (newLat != lastLat || newLon != lastLon) {
                avatarView.SetPosition(newLat, newLon);
                lastLat = newLat;
                lastLon = newLon;   
            }
        }

        // controller is set in the constructor and each switch assigns a new one right after
        // clearing it, so it is non-null here outside a switch.
        controller.Update();
    }

    public int lastViewportMinX { get {return _lastViewportMinX; } }
    public int lastViewportMaxX { get {return _lastViewportMaxX; } }
    public int lastViewportMinY { get {return _lastViewportMinY; } }
    public int lastViewportMaxY { get {return _lastViewportMaxY; } }

    private int _lastViewportMaxX;
    private int _lastViewportMinY;
    private int _lastViewportMaxY;
    
    #region Public methods
    public void ActivatePlayerFollowing() {
        this.trackPlayer = true;
    }

    public void DeactivatePlayerFollowing() {
        this.trackPlayer = false;
    }

    public void RecalculateHexes() {
        this.hexMapView.RecalculateHexes();
    }

    public void DisableAvatarArrow() {
        this.avatarView.DisableArrow();
    }

    public void EnableAvatarArrow() {
        this.avatarView.EnableArrow();
    }

    public void DisableAvatarHelper() {
        this.avatarView.DisableHelper();
    }

    public void EnableAvatarHelper() {
        this.avatarView.EnableHelper();
    }

    public Vector2 GetCurrentLatLon() {
        return hexMapView.GetCurrentLatLon();
    }

    /// <summary>
    /// Centers on the first hex of the run path, so the path must not be empty. Like the other
    /// Center methods, it turns off player following first so the next Update does not pull the map
    /// back to the player.
    /// </summary>
    public void CenterOnRun(RunSummaryModel run, bool animated = true) {
        DeactivatePlayerFollowing();
        hexMapView.CenterOnHex(run.runHexPath[0].x, run.runHexPath[0].y, animated);
    }

    public void CenterOnHex(HexModel hex, bool animated = true) {
        DeactivatePlayerFollowing();
        hexMapView.CenterOnHex(hex.x, hex.y, animated);
    }

    public void CenterOnHex(int x, int y, bool animated = true) {
        DeactivatePlayerFollowing();
        hexMapView.CenterOnHex(x, y, animated);
    }

    public void CenterOnLatLon(float lat, float lon, bool animated = true) {
        DeactivatePlayerFollowing();
        hexMapView.CenterOnLatLon(lat, lon, animated);
    }
    
    public void AddBottomScreenOffset(string key, float offset, bool reCenter) {
        hexMapView.AddBottomScreenOffset(key, offset, reCenter);
    }
    
    public void AddTopScreenOffset(string key, float offset, bool reCenter) {
        hexMapView.AddTopScreenOffset(key, offset, reCenter);
    }

    public void RemoveScreenOffset(string key, bool reCenter) {
        hexMapView.RemoveScreenOffset(key, reCenter);
    }

    public Vector2 LatLonForScreenCoord(Vector2 screenCoord) {
        return hexMapView.LatLonForScreenCoord(screenCoord);
    }

    public Vector2 ScreenCoordForLatLon(Vector2 latlon) {
        return hexMapView.ScreenCoordForLatLon(latlon);
    }

    public void Show() {
        hexMapView.Show();
    }

    public void Hide()
    {
        hexMapView.Hide();
    }

    public void EnableHexFetching() {
        hexMapView.EnableHexFetching();
    }

    public void DisableHexFetching() {
        hexMapView.DisableHexFetching();
    }

    public void EnableDragging() {
        hexMapView.EnableDragging();
    }

    public void DisableDragging() {
        hexMapView.DisableDragging();
    }

    /// <summary>
    /// Raises the hexes one after another, 0.3 s apart, then lowers them all together 0.4 s after
    /// the last raise was scheduled. For 3 points, the raises happen at 0, 0.3 and 0.6 s and all
    /// are lowered at 1.3 s. Views are looked up when each delay fires, so hexes not loaded at that
    /// moment are skipped.
    /// </summary>
    public void SignalPath(List<Point> points) {
        int delay = 0;
        foreach (Point p in points) {
            DoAfterDelay(delay * 0.3f, () => {
                HexView view = this.hexMapView.HexViewAtIndex(p.x, p.y);
                if (view != null) {
                    view.SwitchUpBig();
                }
            });
            delay++;
        }
        DoAfterDelay(delay * 0.3f + 0.4f, () => {
            foreach (Point p in points) {
                HexView view = this.hexMapView.HexViewAtIndex(p.x, p.y);
                if (view != null) {
                    view.SwitchDown();
                }
            }
        });
    }

    /// <summary>
    /// Briefly raises one hex and lowers it 0.4 s later. Nothing happens if its view is not loaded.
    /// </summary>
    public void SignalPoint(Point point) {
        HexView view = this.hexMapView.HexViewAtIndex(point.x, point.y);
        if (view != null) {
            view.SwitchUpBig();
            DoAfterDelay(0.4f, view.SwitchDown);
        }
    }

    public void SignalDisplayModeChange(DisplayMode oldMode, DisplayMode newMode) {
        this.hexMapView.SignalDisplayModeChange(oldMode, newMode);
    }

    public void ExecuteOnHexCondition(Predicate<HexView> isHexAffectedPredicate, Action<HexView> action) {
        this.hexMapView.ExecuteOnHexCondition(isHexAffectedPredicate, action);
    }

    public void ExecuteOnAllHex(Action<HexView> action) {
        this.hexMapView.ExecuteOnAllHex(action);
    }

    public void AddHighlight(Predicate<HexModel> predicate) {
        this.hexMapView.AddHighlight(predicate);
    }

    public void RemoveHighlight() {
        this.hexMapView.RemoveHighlight();
    }

    public void AddHighlightHex(int x, int y) {
        // Looks up by the combined HexModel key rather than x and y. A hex with no loaded view is
        // silently ignored.
        HexView hexView = hexMapView.HexViewAtIndex(HexModel.Key(x, y));
        if (hexView) {
            hexView.ShowHighlight();
        }
    }

    public void RemoveHighlightHex(int x, int y) {
        HexView hexView = hexMapView.HexViewAtIndex(HexModel.Key(x, y));
        if (hexView) {
            hexView.HideHighlight();
        }
    }

    /// <summary>
    /// Every loaded hex pops up after a delay equal to its straight-line distance from (x, y) in
    /// index units divided by 5, then drops 0.4 s later. A hex 10 units away pops at 2 s and drops
    /// at 2.4 s, which makes a wave spread outward.
    /// </summary>
    public void Ripple(int x, int y) {
        ExecuteOnHexCondition((HexView h)=>{return true;}, 
            (HexView h)=>{
                float dx = x - h.hexModel.x;
                float dy = y - h.hexModel.y;
                float distance = Mathf.Sqrt(dx * dx + dy * dy);
                DoAfterDelay(distance / 5.0f, ()=>{
                    h.SwitchUpMedium();
                    DoAfterDelay(0.4f, h.SwitchDown);
                });
            }
        );
    }

    public void AddArrows(Predicate<HexView> isHexAffectedPredicate) {
        ExecuteOnHexCondition(isHexAffectedPredicate, (HexView h)=>{
            h.AddArrow();
        });
    }

    public void RemoveArrows() {
        ExecuteOnAllHex((HexView h)=>{
            h.RemoveArrow();
        });
    }

    public void AddArrowOnIndicator(int x, int y) {
        hexMapView.AddArrowOnIndicator(x,y);
    }

    public void AddArrow(HexModel hex) {
        HexView view = hexMapView.HexViewAtIndex(hex.key);
        if (view != null) {
            view.AddArrow();
        }
    }

    public void RemoveArrow(HexModel hex) {
        HexView view = hexMapView.HexViewAtIndex(hex.key);
        if (view != null) {
            view.RemoveArrow();
        }
    }

    public void AddDot(float lat, float lon) {
        hexMapView.AddRunDot(lat, lon);
    }

    public void AddDot(float lat, float lon, Color color) {
        hexMapView.AddRunDot(lat, lon, color);
    }

    public void ClearDots() {
        hexMapView.ClearRunDots();
    }

    private bool _avatarTrackPosition = true;
    public void StartAvatarTrack() {
        _avatarTrackPosition = true;
    }

    public void StopAvatarTrack() {
        _avatarTrackPosition = false;
    }

    public void PositionAvatar(float lat, float lon) {
        avatarView.SetPosition(lat, lon);
    }
    #endregion

    #region Delegate methods
    public void HandleHexTap(HexModel hexModel, HexView view) {
        controller.HandleHexTap(hexModel, view);
    }

    public void HandleMapIndicatorTap(HexModel hexModel, HexView view) {
        controller.HandleMapIndicatorTap(hexModel, view);
    }

    /// <summary>
    /// Turns the visible lat/lon bounds into hex index bounds and asks the world state for hexes in
    /// that range. Each x is computed for the row at its own edge, because the column for a
    /// longitude depends on the row. A margin of 4 hexes is added on every side: if the edges give
    /// x 10 to 20 and y 5 to 12, the request covers x 6 to 24 and y 1 to 16. The padded values are
    /// what the lastViewport properties return.
    /// </summary>
    public void HandleViewBoundsChange(double leftLon, double rightLon, double bottomLat, double topLat, bool empireOnly) {
        int minY = HexGridMath.yForLat((float)bottomLat);
        int minX = HexGridMath.xForYAtLon(minY, (float)leftLon);
        int maxY = HexGridMath.yForLat((float)topLat);
        int maxX = HexGridMath.xForYAtLon(maxY, (float)rightLon);
        _lastViewportMinX = minX - 4;
        _lastViewportMaxX = maxX + 4;
        _lastViewportMinY = minY - 4;
        _lastViewportMaxY = maxY + 4;

        stateManager.worldState.GetHexInBounds(_lastViewportMinX, _lastViewportMaxX, _lastViewportMinY, _lastViewportMaxY, empireOnly);
    }

    public void HandleDrag() {
        // A manual drag stops player following before the controller reacts, so the map is not
        // snapped back on the next Update.
        DeactivatePlayerFollowing();
        controller.HandleDrag();
    }

    public void HandleHold(int x, int y) {
        controller.HandleHold(x,y);
    }

    public void HandleHoldEnd() {
        controller.HandleHoldEnd();
    }
    #endregion

    #region Event handlers
    private void HexFromModel(HexModel hexModel) {
        controller.HexFromModel(hexModel);
    }

    /// <summary>
    /// When ownership changed, the view takes the new model. Otherwise it only resets with the
    /// model it already has. Hexes without a loaded view are ignored.
    /// </summary>
    private void HexOwnershipChanged(HexModel hexModel, bool ownershipChange) {
        HexView view = hexMapView.HexViewAtIndex(hexModel.x, hexModel.y);
        if (view != null) {
            if (ownershipChange) {
                view.HexModelSwap(hexModel);
            } else {
                view.Reset();
            }
        }
    }
    private void HandleLogin() {
        RecalculateHexes();
    }

    /// <summary>
    /// Only hexes that currently have a view are updated. The rest get their new model when they
    /// are next loaded.
    /// </summary>
    private void HandleResetHexes(List<HexModel> hexes) {
        foreach (HexModel h in hexes) {
            HexView view = hexMapView.HexViewAtIndex(h.x, h.y);
            if (view != null) {
                view.HexModelSwap(h);
            }
        }
    }

    /// <summary>
    /// Looks up the building at district rank + 1, building 0, and bumps its view. The bump is at
    /// max height if it is the selected hex, otherwise at min height. It stops early when there is
    /// no current player, no such building or no loaded view.
    /// </summary>
    private void HandleMainBump(int rank) {
        if (currentPlayer == null) return;
        HexModel building = stateManager.worldState.GetBuilding(rank + 1, 0);
        if (building == null) return;
        HexView view = hexMapView.HexViewAtIndex(building.key);
        if (view != null) {
            if (building.x == stateManager.uiState.selectedHexX && building.y == stateManager.uiState.selectedHexY) {
                view.BumpAtMaxHeight();
            } else {
                view.BumpAtMinHeight();
            }
        }
    }
    #endregion
}
