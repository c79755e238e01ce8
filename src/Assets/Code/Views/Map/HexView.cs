/*
 * Draws one map hex from its HexModel and keeps it in step with that model. Initialize places the
 * hex at its grid cell's map point and builds its child objects once: top mesh, sides, road and
 * water meshes, and sprite layers. Reset then sets materials, the building sprite, the crate,
 * meshes and indicators from the model, and animates toward a target height. Height lives in a
 * ValueAnimator: the Switch, Bump and Bob methods queue animations on it, and Update copies its
 * value onto the top and sides while it runs. Pointer presses and clicks are passed to the owning
 * HexMapView.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One hex on the map (map units, under the HexMapView's map root): its top face and sides colored by
/// owner and control points, its building or castle sprite, its road and water meshes, a highlight,
/// a tutorial arrow, and the map indicators of what sits on it (castle, barbarians, chest, stored science).
/// A press and click on it (its collider is the hex) are a tap on the hex; its indicators are its children.
/// </summary>
public class HexView : RAEMonoBehaviour, IPointerDownHandler, IPointerClickHandler {
    /// <summary>
    /// BUMP_DURATION is the length of each bump leg and also BobAndReset's delay. The redraw there
    /// therefore lands as the dip reaches 0.
    /// </summary>
    const float BUMP_DURATION = 0.1f;
    const float SWITCH_DURATION = 0.2f;

    public HexModel hexModel { get; private set; }
    /// <summary>
    /// A persistent hex rests raised by selectedHexHeight, and Reset and SwitchDown return it to
    /// that raised height rather than the base.
    /// </summary>
    public bool persistent;
    public bool showAtAllZoom;
    /// <summary>
    /// Passed to the castle and barbarian indicators' Setup each time UpdateIndicators runs.
    /// </summary>
    public bool isRunnedOver;

    public MeshRenderer topRenderer { get; private set; }
    public MeshRenderer sidesRenderer { get; private set; }
    public SpriteRenderer buildingRenderer { get; private set; }
    public SpriteRenderer crateRenderer { get; private set; }
    public SpriteRenderer highlightRenderer { get; private set; }
    public OSMMeshesView meshesView { get; private set; }

    private HexMapView map;
    private ValueAnimator heightAnimator;
    private GameObject top;
    private GameObject arrow;
    /// <summary>
    /// When set, BaseHeight is 0 regardless of owner or control points.
    /// </summary>
    private bool flat;
    /// <summary>
    /// The height the hex settles at. Bump returns to it, so Switch and BumpAt methods update it
    /// before animating.
    /// </summary>
    private float targetHeight;
    /// <summary>
    /// Can hold destroyed indicators. Every lookup first drops them with RemoveAll(i =&gt; i ==
    /// null), which uses Unity's null check.
    /// </summary>
    private List<MapIndicatorView> indicators = new List<MapIndicatorView>();

    /// <summary>
    /// One mesh shared by every hex's collider, top and sides, built on the first HexMesh call.
    /// </summary>
    private static Mesh hexMesh;

    /// <summary>
    /// Must be called once before any other method, because Reset, SetMaterial and the height
    /// methods all use the renderers and animator made here.
    /// </summary>
    public void Initialize(HexMapView map, HexModel model) {
        this.map = map;
        hexModel = model;

        float lat, lon;
        HexGridMath.XYToLatLon(model.x, model.y, out lat, out lon);
        // The point is negated as in AvatarView.SetPosition, so hexes and the player's marker are
        // placed the same way.
        Vector2 mapPoint = -OSMMapView.LatLonToMapPoint(new Vector2(lon, lat));
        transform.localPosition = new Vector3(mapPoint.x, mapPoint.y, 0);

        heightAnimator = ValueAnimator.Create(gameObject, 0);
        // The collider uses the same hex mesh as the top, so pointer events hit this hex within
        // its outline.
        gameObject.AddComponent<MeshCollider>().sharedMesh = HexMesh();

        top = new GameObject("top");
        top.transform.SetParent(transform, false);
        top.AddComponent<MeshFilter>().sharedMesh = HexMesh();
        topRenderer = top.AddComponent<MeshRenderer>();

        GameObject sides = new GameObject("sides");
        sides.transform.SetParent(transform, false);
        sides.AddComponent<MeshFilter>().sharedMesh = HexMesh();
        sidesRenderer = sides.AddComponent<MeshRenderer>();

        // Roads and water are on the top object, so they move with the hex's height.
        meshesView = top.AddComponent<OSMMeshesView>();
        meshesView.roadsMaterial = ColorFactory.roadsMaterial;
        meshesView.waterMaterial = ColorFactory.waterMaterial;

        // The sprite layers sit further along negative z, the direction the top rises: highlight
        // at 0.01, building at 0.02 and crate at 0.03, each times spriteScale. This places the
        // crate beyond the building and the building beyond the highlight.
        buildingRenderer = AddSprite("building", 0.02f);
        crateRenderer = AddSprite("crate", 0.03f);
        crateRenderer.sprite = store.gemOnMap;
        highlightRenderer = AddSprite("highlight", 0.01f);
        highlightRenderer.sprite = store.hightlightHex;
        highlightRenderer.gameObject.SetActive(false);

        // Reset queues an animation to the target height. SetValue then puts the animator at that
        // height at once, and ApplyHeight draws it, so a new hex starts at its height instead of
        // 0.
        Reset();
        heightAnimator.SetValue(targetHeight);
        ApplyHeight();
    }

    public void OnPointerDown(PointerEventData e) {
        map.HandleHexPress(this);
    }

    public void OnPointerClick(PointerEventData e) {
        map.HandleHexClick(this);
    }

    void Update() {
        // The height is applied only while the animator runs. Initialize applies it once for the
        // starting value.
        if (heightAnimator != null && heightAnimator.isAnimating) {
            ApplyHeight();
        }
    }

    #region Model and visuals

    /// <summary>
    /// Keeps all child objects and redraws them from the new model.
    /// </summary>
    public void HexModelSwap(HexModel model) {
        hexModel = model;
        Reset();
    }

    // Redraws everything from the model.
    public void Reset() {
        // The sprite is chosen in this order: castle, barbarian camp, ruin, building, forest, and
        // the first match wins. For example, a castle hex that also has a building shows the
        // castle. An empty art array leaves the sprite null, and the building object is then
        // hidden.
        PlayerHexModel playerHex = hexModel.playerHex;

        SetMaterial(MaterialForModel());

        Sprite sprite = null;
        ArtDesign art = GameDesign.design.artDesign;
        if (hexModel.castle != null) {
            sprite = art.castles.Length > 0 ? art.castles[0] : null;
        } else if (hexModel.barbarian != null) {
            sprite = art.barbarianCamps.Length > 0 ? art.barbarianCamps[0] : null;
        } else if (playerHex != null && playerHex.isRuin) {
            sprite = art.ruins.Length > 0 ? art.ruins[0] : null;
        } else if (playerHex != null && playerHex.HasBuilding()) {
            sprite = art.GetSprite(playerHex.district, playerHex.building);
        } else if (hexModel.forest) {
            // A forest counts as owned when the hex has any owner, not only the current player.
            bool owned = playerHex != null && playerHex.ownerId != null;
            Sprite[] forests = owned ? art.ownedForest : art.unownedForest;
            sprite = forests.Length > 0 ? forests[0] : null;
        }
        buildingRenderer.sprite = sprite;
        buildingRenderer.gameObject.SetActive(sprite != null);

        crateRenderer.gameObject.SetActive(hexModel.crate != null);

        // Meshes are rebuilt only when the model has road or water triangles. When it has neither,
        // the meshes already built are left as they are.
        if (hexModel.roadTris != null || hexModel.waterTris != null) {
            meshesView.CleanUp();
            meshesView.Initialize(hexModel.roadTris, hexModel.roadVertices, hexModel.waterTris, hexModel.waterVertices,
                Consts.Map.ROADS_Z * Consts.Hexes.spriteScale, Consts.Map.WATER_Z * Consts.Hexes.spriteScale, false);
        }

        UpdateIndicators();

        // targetHeight is set before the animation is queued, and ClearQueue first drops any bump
        // still in its queue.
        targetHeight = BaseHeight();
        if (persistent) {
            targetHeight += Consts.Hexes.selectedHexHeight;
        }
        heightAnimator.ClearQueue();
        heightAnimator.QueueAnimation(targetHeight, SWITCH_DURATION);
    }

    /// <summary>
    /// SideMaterials reads the top material, because battleSuccessMaterial switches the sides to
    /// their unowned look.
    /// </summary>
    public void SetMaterial(Material material) {
        topRenderer.sharedMaterial = material;
        sidesRenderer.sharedMaterials = SideMaterials(material);
    }

    public void HideCrate() {
        crateRenderer.gameObject.SetActive(false);
    }

    public void ShowHighlight() {
        highlightRenderer.gameObject.SetActive(true);
    }

    public void HideHighlight() {
        highlightRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only one arrow exists at a time, and a second call keeps the existing one.
    /// </summary>
    public void AddArrow() {
        if (arrow == null) {
            arrow = Instantiate(store.mapArrow);
            arrow.transform.SetParent(transform, false);
            arrow.transform.localPosition = new Vector3(0, 0, -0.05f * Consts.Hexes.spriteScale);
        }
    }

    public void RemoveArrow() {
        if (arrow != null) {
            Destroy(arrow);
            arrow = null;
        }
    }

    /// <summary>
    /// The created view is not added to indicators, so GetMapIndicator and RemoveMapIndicator never
    /// find it.
    /// </summary>
    public void ShowControlPointIndicator(BigInteger quantity) {
        ControlPointIndicatorView.Create(gameObject, quantity);
    }

    #endregion

    #region Height

    /// <summary>
    /// This is the current animated value, not targetHeight.
    /// </summary>
    public float height {
        get { return heightAnimator.value; }
    }

    /// <summary>
    /// Big raises by selectedHexHeight over the base, and medium raises by selectedHexDipHeight.
    /// </summary>
    public void SwitchUpBig() {
        SwitchTo(BaseHeight() + Consts.Hexes.selectedHexHeight);
    }

    public void SwitchUpMedium() {
        SwitchTo(BaseHeight() + Consts.Hexes.selectedHexDipHeight);
    }

    public void SwitchDown() {
        SwitchTo(persistent ? BaseHeight() + Consts.Hexes.selectedHexHeight : BaseHeight());
    }

    /// <summary>
    /// Two queued legs of BUMP_DURATION each: up by selectedHexDipHeight above targetHeight, then
    /// back down to it.
    /// </summary>
    public void Bump() {
        heightAnimator.ClearQueue();
        heightAnimator.QueueAnimation(targetHeight + Consts.Hexes.selectedHexDipHeight, BUMP_DURATION);
        heightAnimator.QueueAnimation(targetHeight, BUMP_DURATION);
    }

    /// <summary>
    /// targetHeight is set first, so the bump ends at the raised height. BumpAtMinHeight ends at
    /// the base instead.
    /// </summary>
    public void BumpAtMaxHeight() {
        targetHeight = BaseHeight() + Consts.Hexes.selectedHexHeight;
        Bump();
    }

    public void BumpAtMinHeight() {
        targetHeight = BaseHeight();
        Bump();
    }

    // A dip down and back; the visuals are redrawn from the model at the bottom of it.
    public void BobAndReset(bool up) {
        // The dip goes to 0, not to the base, so the hex flattens fully before Reset redraws it.
        heightAnimator.ClearQueue();
        heightAnimator.QueueAnimation(0, BUMP_DURATION);
        DoAfterDelay(BUMP_DURATION, () => {
            // Unity's == null is true for a destroyed object, so the delayed action does nothing
            // if the hex was destroyed during the delay.
            if (this == null) return;
            Reset();
            if (up) {
                SwitchUpBig();
            }
        });
    }

    // Flat hexes lie at height 0 whatever their control points (placing buildings, runs).
    public void SetFlat(bool flat) {
        // SwitchDown uses the new flag at once. A persistent flat hex goes to 0 plus
        // selectedHexHeight.
        this.flat = flat;
        SwitchDown();
    }

    private void SwitchTo(float height) {
        targetHeight = height;
        heightAnimator.ClearQueue();
        heightAnimator.QueueAnimation(height, SWITCH_DURATION);
    }

    /// <summary>
    /// The base is 0 when the hex is flat, has no player hex, or has no owner. Otherwise it comes
    /// from the control points through HexHeightForCP.
    /// </summary>
    private float BaseHeight() {
        if (flat || hexModel.playerHex == null || hexModel.playerHex.ownerId == null) {
            return 0;
        }
        return GameDesign.design.graphicsDesign.HexHeightForCP(hexModel.playerHex.CP);
    }

    /// <summary>
    /// Moves the top by h along negative z and scales the sides by h on z, so at h = 0 the top sits
    /// at the hex's origin.
    /// </summary>
    private void ApplyHeight() {
        float h = heightAnimator.value;
        top.transform.localPosition = new Vector3(0, 0, -h);
        sidesRenderer.transform.localScale = new Vector3(1, 1, h);
    }

    #endregion

    #region Map indicators

    /// <summary>
    /// Matches the exact runtime type, not subclasses, and destroyed entries are removed before the
    /// search.
    /// </summary>
    public T GetMapIndicator<T>() where T : MapIndicatorView {
        indicators.RemoveAll(i => i == null);
        foreach (MapIndicatorView indicator in indicators) {
            if (indicator.GetType() == typeof(T)) {
                return (T)indicator;
            }
        }
        return null;
    }

    /// <summary>
    /// Calls the indicator's own Destroy after dropping it from the list.
    /// </summary>
    public void RemoveMapIndicator<T>() where T : MapIndicatorView {
        T indicator = GetMapIndicator<T>();
        if (indicator != null) {
            indicators.Remove(indicator);
            indicator.Destroy();
        }
    }

    /// <summary>
    /// Only the first live indicator gets the arrow.
    /// </summary>
    public void AddArrowOnIndicator() {
        indicators.RemoveAll(i => i == null);
        if (indicators.Count > 0) {
            indicators[0].AddTutorialArrow();
        }
    }

    /// <summary>
    /// An existing indicator of type T is returned as it is, so each indicator type appears at most
    /// once per hex.
    /// </summary>
    private T AddMapIndicator<T>(GameObject prefab) where T : MapIndicatorView {
        T indicator = GetMapIndicator<T>();
        if (indicator != null) {
            return indicator;
        }
        // the indicator hides and destroys its parent: give it one of its own
        GameObject holder = new GameObject(typeof(T).Name);
        holder.transform.SetParent(transform, false);
        GameObject go = Instantiate(prefab);
        go.transform.SetParent(holder.transform, false);
        // Passing true finds the component even when it is inactive in the prefab copy.
        indicator = go.GetComponentInChildren<T>(true);
        // The indicator's click is routed to the map as a tap on this hex's indicator.
        indicator.onClick = () => map.HandleMapIndicatorTap(this);
        indicator.Initialize();
        indicators.Add(indicator);
        return indicator;
    }

    /// <summary>
    /// Each of the four kinds is added or removed to match the model, so calling this again after a
    /// model change stays in step.
    /// </summary>
    private void UpdateIndicators() {
        if (hexModel.castle != null) {
            AddMapIndicator<CastleIndicatorView>(store.castleMapIndicator).Setup(hexModel.castle, isRunnedOver);
        } else {
            RemoveMapIndicator<CastleIndicatorView>();
        }

        if (hexModel.barbarian != null) {
            AddMapIndicator<BarbarianCampIndicatorView>(store.barbarianMapIndicator).Setup(hexModel.barbarian, isRunnedOver);
        } else {
            RemoveMapIndicator<BarbarianCampIndicatorView>();
        }

        if (hexModel.chest != null) {
            CircleMapIndicatorView chest = AddMapIndicator<CircleMapIndicatorView>(store.circularMapIndicator);
            // The chest indicator bounces until the chest is explained.
            chest.bounce = !hexModel.chest.isExplained;
        } else {
            RemoveMapIndicator<CircleMapIndicatorView>();
        }

        if (hexModel.playerHex != null && hexModel.playerHex.HasStoredScience()) {
            AddMapIndicator<AlertMapIndicatorView>(store.alertMapIndicator).bounce = true;
        } else {
            RemoveMapIndicator<AlertMapIndicatorView>();
        }
    }

    #endregion

    #region Materials

    /// <summary>
    /// Unowned hexes get a single material, chosen only by coast. Owned hexes pick the own or enemy
    /// set by comparing ownerId to the current player's id, then index it by control points.
    /// </summary>
    private Material MaterialForModel() {
        PlayerHexModel playerHex = hexModel.playerHex;
        bool coast = hexModel.isCoast;
        if (playerHex == null || playerHex.ownerId == null) {
            return coast ? ColorFactory.unownedCoastMaterial : ColorFactory.unownedMaterial;
        }
        // A null currentPlayer makes every owned hex count as an enemy hex.
        bool own = currentPlayer != null && playerHex.ownerId == currentPlayer.userId;
        Material[] materials = own ? (coast ? ColorFactory.ownedCoastMaterials : ColorFactory.ownedMaterials)
                                   : (coast ? ColorFactory.enemyOwnedCoastMaterials : ColorFactory.enemyOwnedMaterials);
        return materials[ColorStep(playerHex.CP, materials.Length)];
    }

    private Material[] SideMaterials(Material topMaterial) {
        PlayerHexModel playerHex = hexModel.playerHex;
        bool coast = hexModel.isCoast;
        // The battle-success top material gets the unowned side pair, whoever owns the hex.
        if (playerHex == null || playerHex.ownerId == null || topMaterial == ColorFactory.battleSuccessMaterial) {
            return coast ? new[] { ColorFactory.unownedCoastLeftMaterial, ColorFactory.unownedCoastRightMaterial }
                         : new[] { ColorFactory.unownedLeftMaterial, ColorFactory.unownedRightMaterial };
        }
        bool own = currentPlayer != null && playerHex.ownerId == currentPlayer.userId;
        Material[] left = own ? (coast ? ColorFactory.ownedLeftCoastMaterials : ColorFactory.ownedLeftMaterials)
                              : (coast ? ColorFactory.enemyOwnedLeftCoastMaterials : ColorFactory.enemyOwnedLeftMaterials);
        Material[] right = own ? (coast ? ColorFactory.ownedRightCoastMaterials : ColorFactory.ownedRightMaterials)
                               : (coast ? ColorFactory.enemyOwnedRightCoastMaterials : ColorFactory.enemyOwnedRightMaterials);
        // The step is computed from the left set's length and also indexes the right set, so the
        // right set needs at least as many materials.
        int step = ColorStep(playerHex.CP, left.Length);
        return new[] { left[step], right[step] };
    }

    /// <summary>
    /// Integer division, then clamped to the set. With colorStep 10 and 4 materials, CP 25 gives 2,
    /// CP 100 gives 10 clamped to 3, and a negative CP gives 0. A colorStep of 0 throws
    /// DivideByZeroException.
    /// </summary>
    private static int ColorStep(int CP, int count) {
        return Mathf.Clamp(CP / GameDesign.design.graphicsDesign.colorStep, 0, count - 1);
    }

    #endregion

    /// <summary>
    /// Sprites are children of the top, so they rise with it, and they are scaled by spriteScale
    /// like their z offset.
    /// </summary>
    private SpriteRenderer AddSprite(string name, float z) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(top.transform, false);
        go.transform.localPosition = new Vector3(0, 0, -z * Consts.Hexes.spriteScale);
        go.transform.localScale = Vector3.one * Consts.Hexes.spriteScale;
        return go.AddComponent<SpriteRenderer>();
    }

    // A pointy-top hex of the grid's radius, in map units, centered on the origin.
    public static Mesh HexMesh() {
        if (hexMesh == null) {
            float r = HexGridMath.HEX_RADIUS / 360f;
            float s = HexGridMath.SIDE_RADIUS / 360f;
            float c = HexGridMath.CENTER_TO_MID_CORNER_Y / 360f;
            hexMesh = new Mesh();
            hexMesh.vertices = new Vector3[] {
                Vector3.zero,
                new Vector3(0, r, 0), new Vector3(s, c, 0), new Vector3(s, -c, 0),
                new Vector3(0, -r, 0), new Vector3(-s, -c, 0), new Vector3(-s, c, 0)
            };
            hexMesh.triangles = new int[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5, 0, 5, 6, 0, 6, 1 };
        }
        return hexMesh;
    }
}
