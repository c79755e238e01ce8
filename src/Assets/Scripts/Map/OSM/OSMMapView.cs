using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The OSM background map: keeps one OSMTileView per slippy tile that the view needs at the current zoom
/// (tiles stop at zoom 11; closer in, the hexes carry their own road and water meshes).
/// Everything under it is in map units: x = (lon + 180) / 360, y = -(Web Mercator y of the tile grid), one unit for the world.
/// </summary>
public class OSMMapView : MonoBehaviour, OSMTileViewDelegate {
  public const int MAX_TILE_ZOOM = 11;
  private const int MAX_TILES = 48;

  private Dictionary<string, OSMTileView> tiles = new Dictionary<string, OSMTileView>();
  private int zoomLevel;

  // The negative of the map point of a (lon, lat): the offset that brings that point to the origin.
  public static Vector2 LatLonToMapPoint(Vector2 lonLat) {
    float x = (lonLat.x + 180f) / 360f;
    double latRad = lonLat.y * Mathf.Deg2Rad;
    double y = (1.0 - System.Math.Log(System.Math.Tan(latRad) + 1.0 / System.Math.Cos(latRad)) / System.Math.PI) / 2.0;
    return new Vector2(-x, (float)y);
  }

  // (lon, lat) of a map point.
  public static Vector2 MapPointToLatLon(Vector2 mapPoint) {
    float lon = mapPoint.x * 360f - 180f;
    double lat = System.Math.Atan(System.Math.Sinh(System.Math.PI * (1.0 + 2.0 * mapPoint.y))) * Mathf.Rad2Deg;
    return new Vector2(lon, (float)lat);
  }

  public int GetZoomLevel() {
    return zoomLevel;
  }

  public int tileCount {
    get { return tiles.Count; }
  }

  // Loads the tiles covering the map rectangle [min, max] (map units) at this zoom, and drops the others.
  public void UpdateView(Vector2 min, Vector2 max, int zoom) {
    zoomLevel = zoom;
    int tileZoom = Mathf.Clamp(zoom, 0, MAX_TILE_ZOOM);
    int n = 1 << tileZoom;
    int left = Mathf.Clamp(Mathf.FloorToInt(min.x * n), 0, n - 1);
    int right = Mathf.Clamp(Mathf.FloorToInt(max.x * n), 0, n - 1);
    int top = Mathf.Clamp(Mathf.FloorToInt(-max.y * n), 0, n - 1);
    int bottom = Mathf.Clamp(Mathf.FloorToInt(-min.y * n), 0, n - 1);

    HashSet<string> needed = new HashSet<string>();
    for (int x = left; x <= right; x++) {
      for (int y = top; y <= bottom; y++) {
        if (needed.Count >= MAX_TILES) {
          break;
        }
        string key = tileZoom + "," + x + "," + y;
        needed.Add(key);
        if (!tiles.ContainsKey(key)) {
          AddTile(key, tileZoom, x, y);
        }
      }
    }

    List<string> unneeded = new List<string>();
    foreach (string key in tiles.Keys) {
      if (!needed.Contains(key)) {
        unneeded.Add(key);
      }
    }
    foreach (string key in unneeded) {
      if (tiles[key] != null) {
        Destroy(tiles[key].gameObject);
      }
      tiles.Remove(key);
    }
  }

  private void AddTile(string key, int zoom, int x, int y) {
    GameObject go = new GameObject("tile " + zoom + "/" + x + "/" + y);
    go.transform.SetParent(transform, false);
    OSMTileView tile = go.AddComponent<OSMTileView>();
    tiles[key] = tile;
    tile.Initialize(this, zoom, x, y, () => { }, () => {
      Debug.LogWarning("[OSMMapView] tile " + key + " failed to load");
    });
  }
}
