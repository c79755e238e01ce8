/*
 * Simulates a runner moving along the current path for editor play, in place of real location
 * data. Each path point's x and y serve as longitude and latitude, and z is a distance along the
 * path compared against simulatedRunSpeed times elapsed time. Init must run first to load the
 * first segment. Update then advances the active segment, and the lat and lon getters interpolate
 * within it. Heading, accuracy and background queries return fixed values.
 */
using UnityEngine;

public class EditorLocationDelegate : ILocationDelegate {

  private int index = 0;
  private Vector3 currentStart;
  private Vector3 currentEnd;
  private float startTime = 0.0f;

  public EditorLocationDelegate() {
    
  }

  /// <summary>
  /// Linear interpolation within the current segment by travelled distance; for example, start z 0,
  /// end z 100, speed 5 and 10 s elapsed give distance 50 and fraction 0.5, so lat lies halfway
  /// between the two y values.
  /// </summary>
  public override float lat {
    get {
      return currentStart.y + (currentEnd.y - currentStart.y) * (MainManager.instance.simulatedRunSpeed * (Time.time - startTime) - currentStart.z) / (currentEnd.z - currentStart.z);
    }
  }

  public override float lon {
    get {
      return currentStart.x + (currentEnd.x - currentStart.x) * (MainManager.instance.simulatedRunSpeed * (Time.time - startTime) - currentStart.z) / (currentEnd.z - currentStart.z);
    }
  }

  public override float heading {
    get {
      return 0;
    }
  }

  public override bool hasHeading {
    get {
      return false;
    }
  }

  public override float horizontalAccuracy {
    get {
      return 1;
    }
  }

  public override bool querying {
    get {
      return true;
    }
  }

  public override bool isLocationEnabled {
    get {
      // Location reads as disabled only when DEBUG is on and the simulated lack of location is
      // requested.
      return !Consts.DEBUG || !MainManager.instance.simulateLackOfLocation;
    }
  }

  public override void Init(System.Action onInit) {
    var path = mainManager.currentPath.path;
    index = 0;
    startTime = 0.0f;
    // Requires at least two path points, since the first segment runs from point 0 to point 1.
    currentStart = path[0];
    currentEnd = path[1];

    onInit();
  }

  public override BackgroundLatLon[] GetBackgroundLatLon(long since) {
    return null;
  }
  public override void ClearBackgroundLatLon() {

  }
  public override bool HasBackgroundLatLon() {
    return false;
  }

  public override void Update() {
    var path = mainManager.currentPath.path;
    // Advances at most one segment per call once the travelled distance passes the next point's z,
    // wrapping at the end of the path.
    if (path[(index + 1) % path.Length].z < MainManager.instance.simulatedRunSpeed * (Time.time - startTime)) {
      index = (index + 1) % path.Length;
      currentStart = path[index];
      currentEnd = path[(index + 1) % path.Length];
      // Back at the first segment, elapsed time restarts so the distance counts up from zero
      // again.
      if (index == 0) {
        startTime = Time.time;
      }
    }
  }

  public override void StartQuerying() {

  }

  public override void StopQuerying() {

  }

  public override void HandlePause() {

  }

  public override void HandleUnpause() {

  }

  public override void StartBackgroundQuery() {}

  public override void StopBackgroundQuery() {}

}
