/*
 * Marker placed on a run dot, showing a distance with its unit and a pace string.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SplitIndicatorView : MonoBehaviour {
    public Text distanceText;
    public Text paceText;

    public static void Create(GameObject targetGO, float distance, int pace, bool useImperial)
    {
        GameObject go = GameObject.Instantiate(PrefabStore.store.splitIndicator);
        // Parenting without keeping world position makes the marker adopt the dot's transform.
        go.transform.SetParent(targetGO.transform, false);

        var controller = go.GetComponent<SplitIndicatorView>();
        controller.Setup(distance, pace, useImperial);
    }

    void Setup(float distance, int pace, bool useImperial)
    {
        // Distance is truncated, e.g. 2.9 with imperial units shows "2MI".
        this.distanceText.text = (int)distance + (useImperial ? "MI" : "KM");
        this.paceText.text = RunSummaryModel.TimeToPace(pace);
    }

}
