/*
 * Displays one map tile, picked by zoom level and x/y index, as roads, water, place labels and a
 * background quad. Initialize adds the mesh and label components and then asks TileResource for
 * stored tile data. If that lookup fails, or returns no place names, the mesh is generated
 * client-side instead. Both paths end in InitializeMesh, which builds the content, sets loaded and
 * shows the tile. Until then Show and Hide do nothing, and Update switches labels on or off each
 * frame by comparing the delegate's zoom with the tile's.
 */
using System.Collections.Generic;
using UnityEngine;
using MonoBehaviourExtension;
using RAE.Utils;
using PRISAREN.API;

public class OSMTileView : RAEMonoBehaviour {
  public int zoom { get; private set; }
  public int x { get; private set; }
  public int y { get; private set; }

  private bool loaded;
  private bool showing;

  /// <summary>
  /// Only takes effect together with Consts.DEBUG, and then makes every tile skip the TileResource
  /// lookup and generate its mesh.
  /// </summary>
  private static bool REGENERATE_TILE = false;

  private OSMMeshesView tileOSMMeshesView;
  private OSMPlacesView tileOSMPlacesView;
  private GameObject bg;
  private Mesh bgMesh;
  private MeshRenderer bgMeshRenderer;
  private OSMTileViewDelegate viewDelegate;

  public void Initialize(
    OSMTileViewDelegate viewDelegate,
    int zoomLevel,
    int tileX,
    int tileY,
    System.Action loadSuccess,
    System.Action loadFail
  ) {
    this.viewDelegate = viewDelegate;
    this.zoom = zoomLevel;
    this.x = tileX;
    this.y = tileY;

    tileOSMMeshesView = gameObject.AddComponent<OSMMeshesView>();
    tileOSMPlacesView = gameObject.AddComponent<OSMPlacesView>();

    tileOSMPlacesView.Initialize();

    if (Consts.DEBUG && REGENERATE_TILE) {
      GenerateAndDisplay(loadSuccess);
    } else {
      TileResource.Find(x, y, zoomLevel, this, (tileResource) => {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // callback arriving after the tile was destroyed stops here.
        if (this == null) return; // deleted

        // A resource without place names is treated as unusable and the tile is generated locally
        // instead.
        if (tileResource.placeNames == null) {
          GenerateAndDisplay(loadSuccess);
        } else {
          InitializeMesh(
            tileResource.roadTris,
            tileResource.roadVertices,
            tileResource.waterTris,
            tileResource.waterVertices,
            tileResource.placeNames,
            tileResource.placeLocations,
            tileResource.placeSizes
          );
          loadSuccess();
        }
      }, (err) => {
        // getting data from server failed: generate a mesh client-side
        GenerateAndDisplay(loadSuccess);
      });
    }
  }

  private void GenerateAndDisplay(System.Action loadSuccess) {
    MainManager.osmManager.GenerateTileMesh(zoom, x, y, 
      (tileResource) => {
        if (this == null) return; // deleted

        InitializeMesh(
          tileResource.roadTris,
          tileResource.roadVertices,
          tileResource.waterTris,
          tileResource.waterVertices,
          tileResource.placeNames,
          tileResource.placeLocations,
          tileResource.placeSizes
        );
        loadSuccess();
      }, null);
  }

  void Update() {
    // get zoom level
    int currZoom = viewDelegate.GetZoomLevel();

    // Labels show at the tile's own zoom, and max-zoom tiles also keep their labels when the view
    // zooms in past MAX_TILE_ZOOM.
    if (currZoom == zoom || (currZoom > OSMMapView.MAX_TILE_ZOOM && zoom == OSMMapView.MAX_TILE_ZOOM)) {
      tileOSMPlacesView.Show();
    } else {
      tileOSMPlacesView.Hide();
    }
  }

  void InitializeMesh
  (
    List<int> roadTris,
    List<Vector2> roadVertices,
    List<int> waterTris,
    List<Vector2> waterVertices,
    List<string> placeNames,
    List<Vector2> placeLocations,
    List<float> placeSizes
  ) {
    if (tileOSMMeshesView != null) {
      // CleanUp is called before every Initialize on the meshes view.
      tileOSMMeshesView.CleanUp();
      tileOSMMeshesView.Initialize(
        roadTris,
        roadVertices,
        waterTris,
        waterVertices,
        Consts.Map.ROADS_Z,
        Consts.Map.WATER_Z,
        true //should bake collider
      );
    }
    tileOSMPlacesView.Setup(placeNames, placeLocations, placeSizes);

    InitializeBG();

    transform.localPosition = new Vector3(0, 0, 0);
    // A z scale of 0.1 shrinks the ROADS_Z and WATER_Z offsets of the child meshes to a tenth.
    transform.localScale = new Vector3(1, 1, 0.1f);

    // Must be set before Show, whose guard returns early while loaded is false.
    loaded = true;

    Show();
  }

  void InitializeBG() {
    // The map is a unit square split into 2^zoom tiles per side, with rows growing along negative
    // y; e.g. zoom 2, x 1, y 3 gives tileLength 0.25 and position (0.25, -0.75).
    float divisionSide = Mathf.Pow(2, zoom);
    float tileLength = 1.0f / divisionSide;
    float positionX = (x / divisionSide);
    float positionY = (-((float)y) / divisionSide);
    
    bg = new GameObject();
    bg.name = "bg";
    bg.transform.parent = this.transform;
    bg.transform.localPosition = new Vector3(positionX, positionY, 0);
    bg.transform.localScale = new Vector3(1, 1, 1);
    
    MeshFilter filter = bg.AddComponent<MeshFilter>();
    bgMeshRenderer = bg.AddComponent<MeshRenderer>();

    bgMesh = new Mesh();

    // At 0 the quad matches the tile exactly; a positive value would widen each edge by that
    // amount.
    float overhang = 0;

    //create the vertices
    Vector3[] vertices = new Vector3[4]; 
    vertices[0] = new Vector3(-overhang, overhang, 0);
    vertices[1] = new Vector3(tileLength + overhang, overhang, 0);
    vertices[2] = new Vector3(-overhang, -(tileLength + overhang), 0);
    vertices[3] = new Vector3(tileLength + overhang, -(tileLength + overhang), 0);
    // Vertices are top-left, top-right, bottom-left, bottom-right, and the two triangles 0-1-2 and
    // 1-3-2 cover the quad.
    int[] tri = new int[6];
    tri[0] = 0;
    tri[1] = 1;
    tri[2] = 2;
    tri[3] = 1;
    tri[4] = 3;
    tri[5] = 2;

    bgMesh.vertices = vertices;
    bgMesh.triangles = tri;

    filter.mesh = bgMesh;
    bgMeshRenderer.sharedMaterial = ColorFactory.mapBackgroundMaterial;
  }

  void OnDestroy() {
    if (bgMesh != null) {
      // A mesh created with new Mesh is not freed with its GameObject, so it is destroyed here
      // explicitly.
      Destroy(bgMesh);
    }
  }

  public void Hide() {
    if (!loaded) {
      return;
    }

    if (!showing) {
      // already hidden. don't bother
      return;
    }
    showing = false;
    // Deactivating the GameObject also stops Update, so label toggling pauses while the tile is
    // hidden.
    gameObject.SetActive(false);
  }

  public void Show() {
    if (!loaded) {
      // not loaded, so don't show
      return;
    }
    if (showing) {
      // already showing. don't bother
      return;
    }
    showing = true;
    gameObject.SetActive(true);
  }
}
