/*
 * Runs the map during onboarding. Tapping a hex asks the world state to place the current player's
 * settlement, while indicator taps and holds are ignored. OnStart subscribes to the world state's
 * placement events and OnEnd removes the same handlers, so the two calls must stay paired. After
 * each successful placement, the initial empire around the settlement is highlighted and
 * remembered, and Update re-applies those highlights every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

public class OnboardingMapController : HexMapController {
    
    bool initialPlacing;
    private List<Point> highlitHexes = null;

    public OnboardingMapController() { }

    public override void OnStart() {
        base.OnStart();

        // True only when the player has no settlement when the controller starts; nothing here
        // updates it after a placement.
        initialPlacing = !stateManager.currentPlayer.HasSettlement();
        stateManager.worldState.onPlaceStronghold += HandlePlaceStronghold;
        stateManager.worldState.onFailedToPlaceStronghold += HandleFailedPlaceStronghold;
    }

    public override void OnEnd() {
        base.OnEnd();
        stateManager.worldState.onPlaceStronghold -= HandlePlaceStronghold;
        stateManager.worldState.onFailedToPlaceStronghold -= HandleFailedPlaceStronghold;
    }

    public override void HandleHexTap(HexModel hexModel, HexView view) {
        // The result comes back through the subscribed placement events, not through a return
        // value.
        stateManager.worldState.PlaceSettlementForCurrent(hexModel.x, hexModel.y, initialPlacing);
    }

    public override void HandleMapIndicatorTap(HexModel hexModel, HexView view) {}

    public override void HandleHold(int x, int y) {}

    public override void HandleHoldEnd() {}

    public override void Update()
    {
        base.Update();
        // update all highlit indicies, they are removed on empire changes
        if (highlitHexes != null)
        {
            foreach (Point p in highlitHexes)
            {
                HexView v = hexMapView.HexViewAtIndex(p.x, p.y);
                if (v != null)
                    v.ShowHighlight();
            }
        }
    }

    private void HandlePlaceStronghold() {
        // remove previous
        if (highlitHexes != null)
        {
            // Clears the previous placement's highlights so that only the newest empire stays lit.
            foreach (Point p in highlitHexes)
            {
                HexView v = hexMapView.HexViewAtIndex(p.x, p.y);
                if (v != null)
                    v.HideHighlight();
            }
        }
        
        // highlight
        int x = currentPlayer.settlementX;
        int y = currentPlayer.settlementY;
        // Hexes with no view at that index are skipped here and in Update.
        foreach (Point p in stateManager.worldState.GetInitialEmpire(x, y)) {
            HexView view = hexMapView.HexViewAtIndex(p.x, p.y);
            if (view != null) {
                view.ShowHighlight();
            }
        }

        // save for update render
        highlitHexes = new List<Point>(stateManager.worldState.GetInitialEmpire(x, y));
    }

    private void HandleFailedPlaceStronghold(NoPlacingReason reason, int x, int y) {
    }
    
}
