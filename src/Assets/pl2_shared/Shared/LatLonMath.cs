/*
 * Logs the LatLonMath distance for four coordinate pairs next to an expected distance in
 * kilometres, so the two can be compared by eye; nothing asserts.
 */
using UnityEngine;

public class TestLatLon : MonoBehaviour
{
  void Start()
  {
    Test(50, 0, 50.3f, 0.2f, 36);
    Test(0, 20, -0.1f, 19.9f, 16);
    Test(-60, 30, -60.02f, 30, 2);
    Test(-60, 30, -60.2f, 30, 22);
  }

  void Test(float lat1, float lon1, float lat2, float lon2, float actual)
  {
    Debug.Log("Distance between (" + lat1 + ", " + lon1 + ") and (" + lat2 + ", " + lon2 + ") =" + LatLonMath.LatLonDistance(lat1, lon1, lat2, lon2));
    Debug.Log("Actual=" + actual + "km");
  }
}
