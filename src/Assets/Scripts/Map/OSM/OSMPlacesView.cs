/*
 * Builds and toggles a layer of text labels on the map. Initialize creates a child container,
 * Setup instantiates one label per entry under it, and Show and Hide switch the whole container on
 * or off. Initialize must run before Setup, Show or Hide, because all three use the container it
 * creates.
 */
using System.Collections.Generic;
using MonoBehaviourExtension;
using RAE.Utils;
using UnityEngine;

public class OSMPlacesView : MonoBehaviour {
  private GameObject container;
  /// <summary>
  /// Tracks whether the container is active, so Show and Hide can skip calls that would change
  /// nothing. Initialize sets it to true.
  /// </summary>
  private bool showing;

  public OSMPlacesView() {}

  public void Initialize() {
    container = new GameObject("places");
    container.transform.SetParent(this.transform);
    container.transform.localPosition = Vector2.zero;
    showing = true;
  }

  /// <summary>
  /// The three lists are read at the same index, and the loop count comes from placeNames. The
  /// other two lists therefore need at least as many entries.
  /// </summary>
  public void Setup(List<string> placeNames, List<Vector2> placeLocations, List<float> placeSizes) {
    for (int i = 0; i < placeNames.Count; i++) {
      GameObject placeGO = Instantiate(PrefabStore.store.placeName);
      placeGO.name = "place name (" + placeNames[i] + ")";
      placeGO.transform.SetParent(container.transform);
      placeGO.transform.localPosition = placeLocations[i];
      // The scale is 1.5e-06 times the size on every axis, so a size of 1000 gives 0.0015.
      placeGO.transform.localScale = Vector3.one * 1.5e-06f * placeSizes[i];
      TMPro.TMP_Text textMesh = placeGO.GetComponent<TMPro.TMP_Text>();
      textMesh.text = placeNames[i];
    }
  }

  public void Show() {
    if (showing) {
      // already showing. don't bother
      return;
    }
    container.SetActive(true);
    showing = true;
  }

  public void Hide() {
    if (!showing) {
      // already hidden. don't bother
      return;
    }
    container.SetActive(false);
    showing = false;
  }
}
