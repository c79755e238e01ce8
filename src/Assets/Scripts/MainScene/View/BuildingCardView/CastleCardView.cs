/*
 * Shows whether the current player still owns a castle and colours the card by ownership. A
 * dismiss button appears only for a lost castle and passes it to the world state. The
 * capture-duration text is set in OnCreate and recomputed every frame in Update from the clock's
 * seconds.
 */
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;


public class CastleCardView : BuildingCardView {

    public Color ownedTopColor;
    public Color ownedBottomColor;
    public Color unownedTopColor;
    public Color unownedBottomColor;

    public TMP_Text castleNameText;
    public Graphic topImage;
    public Graphic bottomImage;
    public Image crownImage;
    public TMP_Text ownerNameText;
    public TMP_Text durationText;
    public Button dismissButton;



    public override void OnCreate() {
        // Ownership is decided only by comparing the owner's name with the current player's name.
        bool playerOwns = (castle.ownerName == currentPlayer.name);

        castleNameText.text = playerOwns ? "CASTLE OWNED" :"CASTLE LOST";
        topImage.color = playerOwns ? ownedTopColor : unownedTopColor;
        bottomImage.color = playerOwns ? ownedBottomColor : unownedBottomColor;
        // The crown reuses the bottom colour for its ownership state.
        crownImage.color = playerOwns ? ownedBottomColor : unownedBottomColor;
        dismissButton.gameObject.SetActive(!playerOwns);

        ownerNameText.text = castle.ownerName;

        durationText.text = castle.GetCaptureDurationText(clockManager.seconds);


        dismissButton.onClick.AddListener(delegate () {
            stateManager.worldState.DismissLostCastle(castle);
        });
    }

    public override void Update() {
        base.Update();
        durationText.text = castle.GetCaptureDurationText(clockManager.seconds);
    }

    public override void OnDestroy() {
        
    }

    public override bool CanTap() {
        return true;
    }
}
