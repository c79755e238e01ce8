/*
 * Shows a district that is still locked, with its name, a sprite and the name of the era that
 * unlocks it, all read once in OnCreate. It cannot be tapped and holds no subscriptions.
 */
using System;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class LockedDistrictCardView : BuildingCardView {

    public TMP_Text nameText;
    public Image buildingImage;
    public TMP_Text eraUnlockText;
    

    public override void OnCreate() {
        Economy eco = stateManager.worldState.economy;
        Structure model = eco.GetStructure(rank);
        StructureInfo info = model.info;

        nameText.text = info.districtName.ToUpper();
        // The sprite lookup takes a district, which is rank + 1 here, with building 0.
        buildingImage.sprite = GameDesign.design.artDesign.GetSprite((rank + 1), 0);
        eraUnlockText.text = GameDesign.design.economy.GetEraUnlockedAt(rank).name;
    }

    public override void OnDestroy() {
        
    }

    public override bool CanTap() {
        return false;
    }
}
