using UnityEngine;

/// <summary>The player's marker on the map (map units): an arrow for the heading and a helper ring.</summary>
public class AvatarView : MonoBehaviour {
    public GameObject arrow;
    public GameObject helper;

    public void SetPosition(float lat, float lon) {
        Vector2 mapPoint = -OSMMapView.LatLonToMapPoint(new Vector2(lon, lat));
        transform.localPosition = new Vector3(mapPoint.x, mapPoint.y, -0.1f * Consts.Hexes.spriteScale);
    }

    // heading in degrees clockwise from north
    public void DirectArrow(float heading) {
        arrow.transform.localRotation = Quaternion.Euler(0, 0, -heading);
    }

    public void EnableArrow() {
        arrow.SetActive(true);
    }

    public void DisableArrow() {
        arrow.SetActive(false);
    }

    public void EnableHelper() {
        helper.SetActive(true);
    }

    public void DisableHelper() {
        helper.SetActive(false);
    }
}
