/*
 * Shows the name looked up by district and building; holds no subscriptions and is always
 * tappable.
 */
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class DefaultBuildingCardView : BuildingCardView {

    public TMP_Text nameText;

    public override void OnCreate() {
        nameText.text = Buildings.GetName(district, building);
    }

    public override void OnDestroy() {
        
    }

    public override bool CanTap() {
        return true;
    }
}
