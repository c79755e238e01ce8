using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The map: the OSM background, the hex views, the avatar and the run dots, all in map units under one
/// root whose transform is the camera (screen pixels = map units * pixelsPerUnit, origin bottom-left).
/// Taps come from the hex views' clicks; it reads the pointer for holds, drags and scroll zoom, and tells
/// its delegate; asks for the hexes of the view when it moves.
/// </summary>
public class HexMapView : RAEMonoBehaviour {
    /// <summary>
    /// Static, so every map shares it. While it is set, a hex click is not a tap; HandleHexPress
    /// and HandleHexClick clear it.
    /// </summary>
    public static bool DESELECT_THROUGH_DRAG = false;

    public const float DEFAULT_ZOOM = 16f;
    public const float MIN_ZOOM = 3f;
    public const float MAX_ZOOM = 18f;
    const float TILE_PIXELS = 256f;
    const float ANIMATION_DURATION = 0.5f;
    const float HOLD_DURATION = 0.6f;
    const float DRAG_THRESHOLD = 10f;
    const float BOUNDS_CHANGE_PERIOD = 0.5f;
    const int MAX_HEX_VIEWS = 2000;

    private HexMapViewDelegate viewDelegate;
    private GameObject mapRoot;
    private OSMMapView osmMapView;
    private GameObject hexContainer;
    private GameObject dotContainer;
    private Dictionary<int, HexView> hexViews = new Dictionary<int, HexView>();
    private List<GameObject> runDots = new List<GameObject>();
    private Predicate<HexModel> highlight;
    private bool flat;

    // camera: the map point shown at the focus point of the screen, and the zoom (a slippy tile is 256 px at its own zoom)
    private Vector2 focus;
    public float zoom { get; private set; }
    private Vector2 animationFromFocus, animationToFocus;
    private float animationFromZoom, animationToZoom;
    /// <summary>
    /// A negative value means no animation is running; MoveTo sets it to 0 to start one.
    /// </summary>
    private float animationTime = -1;

    private Dictionary<string, float> bottomOffsets = new Dictionary<string, float>();
    private Dictionary<string, float> topOffsets = new Dictionary<string, float>();

    private bool hexFetching = false;
    /// <summary>
    /// Starts true, so the map can be dragged and scroll-zoomed before any EnableDragging call.
    /// </summary>
    private bool dragging = true;
    private bool boundsDirty = true;
    /// <summary>
    /// Starts one period back so the throttle never holds the first fetch.
    /// </summary>
    private float lastBoundsChange = -BOUNDS_CHANGE_PERIOD;
    private Vector2 lastViewMin, lastViewMax;
    private int lastTileZoom = -1;

    private bool pressing, dragStarted, holdSent;
    private Vector2 pressPosition, lastPointer;
    private float pressTime;

    public DisplayMode mode { get; private set; }

    public void Initialize(HexMapViewDelegate viewDelegate) {
        this.viewDelegate = viewDelegate;

        mapRoot = new GameObject("MapRoot");
        mapRoot.transform.SetParent(transform, false);
        osmMapView = new GameObject("OSM").AddComponent<OSMMapView>();
        osmMapView.transform.SetParent(mapRoot.transform, false);
        hexContainer = new GameObject("Hexes");
        hexContainer.transform.SetParent(mapRoot.transform, false);
        dotContainer = new GameObject("RunDots");
        dotContainer.transform.SetParent(mapRoot.transform, false);

        // the game centers the map on the player once it starts, and turns hex fetching on then
        zoom = DEFAULT_ZOOM;
        // Focus is still (0, 0) here; this only lays out the root at the default zoom.
        ApplyCamera();
    }

    public AvatarView AddAvatar(float lat, float lon) {
        GameObject go = Instantiate(store.avatar);
        go.transform.SetParent(mapRoot.transform, false);
        go.transform.localScale = Vector3.one * Consts.Hexes.spriteScale;
        AvatarView avatar = go.GetComponent<AvatarView>();
        avatar.SetPosition(lat, lon);
        return avatar;
    }

    void Update() {
        // The pointer is read first so a drag's focus change is drawn this frame. Bounds come last
        // so they read the camera just applied.
        HandlePointer();

        if (animationTime >= 0) {
            animationTime += Time.deltaTime;
            float t = Mathf.Clamp01(animationTime / ANIMATION_DURATION);
            // Quadratic ease-out: t = 0.5 gives 0.75 of the way.
            float eased = 1 - (1 - t) * (1 - t);
            focus = Vector2.Lerp(animationFromFocus, animationToFocus, eased);
            zoom = Mathf.Lerp(animationFromZoom, animationToZoom, eased);
            if (t >= 1) {
                animationTime = -1;
            }
        }

        ApplyCamera();
        UpdateViewBounds();
    }

    #region Camera

    public float pixelsPerUnit {
        // 256 * 2^zoom. At the default zoom 16, one map unit is 256 * 65536 = 16,777,216 px.
        get { return TILE_PIXELS * Mathf.Pow(2, zoom); }
    }

    public void CenterAndLockOnPlayer(float lat, float lon, bool animated) {
        CenterOnLatLon(lat, lon, animated);
    }

    public void CenterOnHex(int x, int y, bool animated) {
        float lat, lon;
        HexGridMath.XYToLatLon(x, y, out lat, out lon);
        CenterOnLatLon(lat, lon, animated);
    }

    public void CenterOnLatLon(float lat, float lon, bool animated = false) {
        MoveTo(MapPoint(lat, lon), zoom, animated);
    }

    public void CenterOnLatLonAndZoom(float lat, float lon, int zoomLevel, bool animated) {
        // The int zoom is clamped to MIN_ZOOM..MAX_ZOOM in MoveTo.
        MoveTo(MapPoint(lat, lon), zoomLevel, animated);
    }

    // Fits the square in the free part of the screen, less offset pixels at the bottom.
    public void CenterOnSquare(float minLat, float minLon, float maxLat, float maxLon, int offset, bool animated) {
        Vector2 min = MapPoint(minLat, minLon);
        Vector2 max = MapPoint(maxLat, maxLon);
        float width = UnityEngine.Screen.width * 0.8f;
        float height = (UnityEngine.Screen.height - BottomOffset() - TopOffset() - offset) * 0.8f;
        // The floor keeps a zero-size square from dividing by zero; the clamp below then caps the
        // zoom at MAX_ZOOM.
        float spanX = Mathf.Max(Mathf.Abs(max.x - min.x), 1e-9f);
        float spanY = Mathf.Max(Mathf.Abs(max.y - min.y), 1e-9f);
        // This is the zoom whose pixels per unit just fit the larger span. A fit of 256 * 2^14 px
        // per unit gives 14, and fractional results stay fractional.
        float targetZoom = Mathf.Clamp(Mathf.Log(Mathf.Min(width / spanX, height / spanY) / TILE_PIXELS, 2), MIN_ZOOM, MAX_ZOOM);
        float targetPixelsPerUnit = TILE_PIXELS * Mathf.Pow(2, targetZoom);
        // the square's center goes offset/2 pixels above the focus point
        Vector2 center = (min + max) / 2;
        // The pixel shift is converted at the target zoom, not the current one, so it is right
        // once the move ends.
        MoveTo(center - new Vector2(0, offset / 2f) / targetPixelsPerUnit, targetZoom, animated);
    }

    public Vector2 GetCurrentLatLon() {
        return OSMMapView.MapPointToLatLon(focus);
    }

    // (lon, lat) under a screen point
    public Vector2 LatLonForScreenCoord(Vector2 screenCoord) {
        return OSMMapView.MapPointToLatLon(MapPointForScreen(screenCoord));
    }

    // screen point of a (lon, lat)
    public Vector2 ScreenCoordForLatLon(Vector2 latlon) {
        // Arguments are swapped because MapPoint takes (lat, lon) while the vector holds (lon,
        // lat).
        Vector2 mapPoint = MapPoint(latlon.y, latlon.x);
        return FocusScreen() + (mapPoint - focus) * pixelsPerUnit;
    }

    public void AddBottomScreenOffset(string key, float offset, bool reCenter) {
        SetOffset(bottomOffsets, key, offset, reCenter);
    }

    public void AddTopScreenOffset(string key, float offset, bool reCenter) {
        SetOffset(topOffsets, key, offset, reCenter);
    }

    public void RemoveScreenOffset(string key, bool reCenter) {
        // Each offset is zeroed first, so the map moves or re-centers as for any other change, and
        // only then is the key dropped.
        SetOffset(bottomOffsets, key, 0, reCenter);
        SetOffset(topOffsets, key, 0, reCenter);
        bottomOffsets.Remove(key);
        topOffsets.Remove(key);
    }

    private void SetOffset(Dictionary<string, float> offsets, string key, float offset, bool reCenter) {
        float old;
        // A missing key reads as 0, so setting an offset of 0 on an absent key does nothing.
        offsets.TryGetValue(key, out old);
        if (old == offset) {
            return;
        }
        // without re-centering the map stays where it is on the screen, so the focus moves with the focus point
        Vector2 oldFocusScreen = FocusScreen();
        offsets[key] = offset;
        if (!reCenter) {
            animationTime = -1;
            focus += (FocusScreen() - oldFocusScreen) / pixelsPerUnit;
        } else if (animationTime < 0) {
            // This starts from where the old focus now appears and animates back to it, so the
            // same map point slides to the new focus point.
            Vector2 shown = focus + (FocusScreen() - oldFocusScreen) / pixelsPerUnit;
            Vector2 target = focus;
            focus = shown;
            MoveTo(target, zoom, true);
        }
        // Offsets change the visible area, so the hexes are requested again.
        boundsDirty = true;
    }

    private float BottomOffset() {
        float sum = 0;
        foreach (float o in bottomOffsets.Values) sum += o;
        return sum;
    }

    private float TopOffset() {
        float sum = 0;
        foreach (float o in topOffsets.Values) sum += o;
        return sum;
    }

    // where the focus map point is shown: the middle of the screen between the bottom and top offsets
    private Vector2 FocusScreen() {
        float bottom = BottomOffset();
        // Example: on a 1080 x 1920 screen with bottom 300 and top 100, this gives (540, 300 +
        // (1920 - 300 - 100) / 2) = (540, 1060).
        return new Vector2(UnityEngine.Screen.width / 2f, bottom + (UnityEngine.Screen.height - bottom - TopOffset()) / 2f);
    }

    private Vector2 MapPointForScreen(Vector2 screenCoord) {
        // Inverse of ApplyCamera: screen = FocusScreen + (point - focus) * pixelsPerUnit.
        return focus + (screenCoord - FocusScreen()) / pixelsPerUnit;
    }

    private static Vector2 MapPoint(float lat, float lon) {
        // OSMMapView takes (lon, lat); its result is negated to give this map's point.
        return -OSMMapView.LatLonToMapPoint(new Vector2(lon, lat));
    }

    private void MoveTo(Vector2 target, float targetZoom, bool animated) {
        // Every move, animated or not, is clamped to MIN_ZOOM..MAX_ZOOM, and scroll zoom relies on
        // this.
        targetZoom = Mathf.Clamp(targetZoom, MIN_ZOOM, MAX_ZOOM);
        if (animated) {
            animationFromFocus = focus;
            animationFromZoom = zoom;
            animationToFocus = target;
            animationToZoom = targetZoom;
            animationTime = 0;
        } else {
            animationTime = -1;
            focus = target;
            zoom = targetZoom;
            ApplyCamera();
        }
        boundsDirty = true;
    }

    private void ApplyCamera() {
        float ppu = pixelsPerUnit;
        Vector2 focusScreen = FocusScreen();
        mapRoot.transform.localScale = new Vector3(ppu, ppu, ppu);
        // Places the focus map point at FocusScreen: x = focusScreen.x - focus.x * ppu, and the
        // same for y.
        mapRoot.transform.localPosition = new Vector3(focusScreen.x - focus.x * ppu, focusScreen.y - focus.y * ppu, 0);
    }

    #endregion

    #region Fetching and showing

    public void Show() {
        mapRoot.SetActive(true);
    }

    public void Hide() {
        mapRoot.SetActive(false);
    }

    public void EnableHexFetching() {
        hexFetching = true;
        // Marked dirty so the view's hexes are requested on the next Update.
        boundsDirty = true;
    }

    public void DisableHexFetching() {
        hexFetching = false;
    }

    public void EnableDragging() {
        dragging = true;
    }

    public void DisableDragging() {
        dragging = false;
    }

    // Drops every hex view and asks for the view's hexes again.
    public void RecalculateHexes() {
        foreach (HexView view in hexViews.Values) {
            if (view != null) {
                // In Unity, destroyed views compare equal to null, hence the check.
                Destroy(view.gameObject);
            }
        }
        hexViews.Clear();
        boundsDirty = true;
        // Resets the throttle so the new request goes out on the next Update.
        lastBoundsChange = -BOUNDS_CHANGE_PERIOD;
    }

    public void SignalDisplayModeChange(DisplayMode oldMode, DisplayMode newMode) {
        mode = newMode;
        // the new mode's controller builds its hex views from the hexes of the view
        boundsDirty = true;
    }

    private void UpdateViewBounds() {
        Vector2 min = MapPointForScreen(Vector2.zero);
        Vector2 max = MapPointForScreen(new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height));
        // Background tiles come in whole zooms, so 15.4 uses zoom 15 tiles.
        int tileZoom = Mathf.RoundToInt(zoom);
        if (min != lastViewMin || max != lastViewMax || tileZoom != lastTileZoom) {
            lastViewMin = min;
            lastViewMax = max;
            lastTileZoom = tileZoom;
            // The background follows the view on every frame it moves; only the hex request below
            // is throttled.
            osmMapView.UpdateView(min, max, tileZoom);
            UpdateHexVisibility();
            boundsDirty = true;
        }

        // At most one request goes out per BOUNDS_CHANGE_PERIOD and none during an animation. A
        // dirty flag left set is sent once the period passes or the animation ends.
        if (hexFetching && boundsDirty && Time.time - lastBoundsChange >= BOUNDS_CHANGE_PERIOD && animationTime < 0) {
            boundsDirty = false;
            lastBoundsChange = Time.time;
            Vector2 bottomLeft = OSMMapView.MapPointToLatLon(min);
            Vector2 topRight = OSMMapView.MapPointToLatLon(max);
            // The vectors are (lon, lat), so the delegate gets the lons, then the lats, then
            // whether the zoom is below detail level.
            viewDelegate.HandleViewBoundsChange(bottomLeft.x, topRight.x, bottomLeft.y, topRight.y, zoom < Consts.Map.MIN_DETAIL_ZOOM);
            PruneHexViews();
        }
    }

    // Zoomed out, only the hexes shown at all zoom levels (and the persistent ones) stay visible.
    private void UpdateHexVisibility() {
        bool detail = zoom >= Consts.Map.MIN_DETAIL_ZOOM;
        foreach (HexView view in hexViews.Values) {
            if (view != null) {
                view.gameObject.SetActive(detail || view.showAtAllZoom || view.persistent);
            }
        }
    }

    // Past the limit, hex views far out of the view are dropped (they come back with the hexes of the view).
    private void PruneHexViews() {
        if (hexViews.Count <= MAX_HEX_VIEWS) {
            return;
        }
        Vector2 size = lastViewMax - lastViewMin;
        // Keeps a 3 x 3 block of view sizes around the view: a view from (0,0) to (2,1) keeps
        // (-2,-1) to (4,2).
        Rect keep = new Rect(lastViewMin - size, size * 3);
        // Keys are collected first because the dictionary cannot change while it is enumerated.
        List<int> removed = new List<int>();
        foreach (KeyValuePair<int, HexView> pair in hexViews) {
            HexView view = pair.Value;
            // Persistent and show-at-all-zoom views are never pruned. Entries whose object is gone
            // always are.
            if (view == null || (!view.persistent && !view.showAtAllZoom && !keep.Contains((Vector2)view.transform.localPosition))) {
                removed.Add(pair.Key);
                if (view != null) {
                    Destroy(view.gameObject);
                }
            }
        }
        foreach (int key in removed) {
            hexViews.Remove(key);
        }
    }

    #endregion

    #region Hex views

    public HexView HexViewAtIndex(int x, int y) {
        return HexViewAtIndex(HexModel.Key(x, y));
    }

    public HexView HexViewAtIndex(int key) {
        HexView view;
        if (hexViews.TryGetValue(key, out view) && view != null) {
            return view;
        }
        return null;
    }

    public HexView AddHex(HexModel hexModel) {
        // An existing view takes the new model. Flat, highlight and visibility below are applied
        // only to new views.
        HexView view = HexViewAtIndex(hexModel.key);
        if (view != null) {
            view.HexModelSwap(hexModel);
            return view;
        }
        GameObject go = new GameObject("hex " + hexModel.x + "," + hexModel.y);
        go.transform.SetParent(hexContainer.transform, false);
        view = go.AddComponent<HexView>();
        view.Initialize(this, hexModel);
        if (flat) {
            view.SetFlat(true);
        }
        // The stored predicate lets views created after AddHighlight get the highlight too.
        if (highlight != null && highlight(hexModel)) {
            view.ShowHighlight();
        }
        // A new view is hidden when zoomed out until UpdateHexVisibility next runs and applies
        // showAtAllZoom and persistent.
        go.SetActive(zoom >= Consts.Map.MIN_DETAIL_ZOOM);
        hexViews[hexModel.key] = view;
        return view;
    }

    public void ExecuteOnHexCondition(Predicate<HexView> isHexAffectedPredicate, Action<HexView> action) {
        // Iterates a copy so the action may add views without breaking the enumeration.
        foreach (HexView view in new List<HexView>(hexViews.Values)) {
            if (view != null && isHexAffectedPredicate(view)) {
                action(view);
            }
        }
    }

    public void ExecuteOnAllHex(Action<HexView> action) {
        ExecuteOnHexCondition(view => true, action);
    }

    public void AddHighlight(Predicate<HexModel> predicate) {
        highlight = predicate;
        ExecuteOnAllHex(view => {
            if (predicate(view.hexModel)) {
                view.ShowHighlight();
            } else {
                view.HideHighlight();
            }
        });
    }

    public void RemoveHighlight() {
        highlight = null;
        ExecuteOnAllHex(view => view.HideHighlight());
    }

    public void AddArrowOnIndicator(int x, int y) {
        HexView view = HexViewAtIndex(x, y);
        if (view != null) {
            view.AddArrowOnIndicator();
        }
    }

    public void FlattenHexes() {
        // Remembered so hexes added later are flattened too.
        flat = true;
        ExecuteOnAllHex(view => view.SetFlat(true));
    }

    public void ResetHexHeight() {
        flat = false;
        ExecuteOnAllHex(view => view.SetFlat(false));
    }

    public void ClearShowAtAllZoom() {
        ExecuteOnAllHex(view => view.showAtAllZoom = false);
        UpdateHexVisibility();
    }

    public void HandleMapIndicatorTap(HexView view) {
        viewDelegate.HandleMapIndicatorTap(view.hexModel, view);
    }

    #endregion

    #region Run dots

    public GameObject AddRunDot(float lat, float lon) {
        GameObject dot = Instantiate(store.runDot);
        dot.transform.SetParent(dotContainer.transform, false);
        Vector2 mapPoint = MapPoint(lat, lon);
        dot.transform.localPosition = new Vector3(mapPoint.x, mapPoint.y, -0.05f * Consts.Hexes.spriteScale);
        dot.transform.localScale = Vector3.one * Consts.Hexes.spriteScale;
        runDots.Add(dot);
        return dot;
    }

    public GameObject AddRunDot(float lat, float lon, Color color) {
        GameObject dot = AddRunDot(lat, lon);
        // Inactive child sprites are colored too.
        foreach (SpriteRenderer sprite in dot.GetComponentsInChildren<SpriteRenderer>(true)) {
            sprite.color = color;
        }
        return dot;
    }

    public void ClearRunDots() {
        foreach (GameObject dot in runDots) {
            if (dot != null) {
                Destroy(dot);
            }
        }
        runDots.Clear();
    }

    #endregion

    #region Pointer

    private void HandlePointer() {
        Vector2 pointer = Input.mousePosition;

        if (Input.GetMouseButtonDown(0)) {
            // a press on the UI is not the map's
            pressing = !(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject());
            pressPosition = pointer;
            lastPointer = pointer;
            pressTime = Time.time;
            dragStarted = false;
            holdSent = false;
        }

        if (pressing && Input.GetMouseButton(0)) {
            // Moving more than 10 px from the press turns it into a drag, reported once per press.
            // With dragging off, a press can only become a hold.
            if (!dragStarted && dragging && Vector2.Distance(pointer, pressPosition) > DRAG_THRESHOLD) {
                dragStarted = true;
                viewDelegate.HandleDrag();
            }
            if (dragStarted) {
                // A drag cancels any animation. The focus moves against the pointer, converted
                // from px at the current zoom, so the map follows the pointer.
                animationTime = -1;
                focus -= (pointer - lastPointer) / pixelsPerUnit;
                boundsDirty = true;
            } else if (!holdSent && Time.time - pressTime >= HOLD_DURATION) {
                holdSent = true;
                int x, y;
                HexAtScreen(pressPosition, out x, out y);
                viewDelegate.HandleHold(x, y);
            }
            lastPointer = pointer;
        }

        if (Input.GetMouseButtonUp(0)) {
            // HandleHoldEnd is sent only after a hold was sent for this press.
            if (pressing && holdSent) {
                viewDelegate.HandleHoldEnd();
            }
            pressing = false;
        }

        float scroll = Input.mouseScrollDelta.y;
        if (scroll != 0 && dragging) {
            // Each scroll step is 0.25 zoom, applied at once around the focus point, not the
            // pointer.
            MoveTo(focus, zoom + scroll * 0.25f, false);
        }
    }

    // A press on a hex (not on one of its indicators, which take their own presses) starts a possible tap.
    public void HandleHexPress(HexView view) {
        // Clears flags left by the last gesture so the click is judged only on this press.
        MapIndicatorView.PRESSED_ON_INDICATOR = false;
        DESELECT_THROUGH_DRAG = false;
        dragStarted = false;
        holdSent = false;
    }

    // A click on a hex is a tap unless it came from one of its indicators, ended a drag or a hold.
    public void HandleHexClick(HexView view) {
        if (!MapIndicatorView.PRESSED_ON_INDICATOR && !DESELECT_THROUGH_DRAG && !dragStarted && !holdSent) {
            viewDelegate.HandleHexTap(view.hexModel, view);
        }
        // Cleared after every click so a flag set for one click never blocks the next.
        MapIndicatorView.PRESSED_ON_INDICATOR = false;
        DESELECT_THROUGH_DRAG = false;
    }

    private void HexAtScreen(Vector2 screenCoord, out int x, out int y) {
        Vector2 lonLat = LatLonForScreenCoord(screenCoord);
        // lonLat is (lon, lat), so lat goes first here.
        HexGridMath.PreciseLatLonToXY(lonLat.y, lonLat.x, out x, out y);
    }

    #endregion
}
