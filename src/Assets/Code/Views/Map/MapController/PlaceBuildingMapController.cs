using UnityEngine;
using System;

/// <summary>
/// Map mode for placing or moving a building. On start it flattens the hexes and highlights where
/// the building currently is. Each tap asks the world state to place the building on the tapped
/// hex, and the highlight follows each placement. oldHexKey holds the highlighted hex's key, and on
/// end the highlight is cleared and hex heights restored.
/// </summary>
public class PlaceBuildingMapController : HexMapController {
    /// <summary>
    /// Raised on the first hold end after OnStart only.
    /// </summary>
    public event Action onFirstHoldEnd;
    public int district;
    public int building;
    bool start = false;
    /// <summary>
    /// Counts OnStart calls so a delayed highlight from an earlier start is skipped.
    /// </summary>
    int current = 0;

    int oldHexKey = 0;

    public PlaceBuildingMapController(int district, int building) {
        this.district = district;
        this.building = building;
    }
    public override void OnStart() {
        base.OnStart();
        hexMapView.FlattenHexes();
        int id = ++current;
        // After 0.2 s the hex where the building currently is gets highlighted, but only if
        // OnStart has not run again since.
        DoAfterDelay(0.2f, ()=>{
            if (id == current) {
                HexModel h = stateManager.worldState.GetBuilding(district, building);
                HexView hexView = hexMapView.HexViewAtIndex(h.key);
                oldHexKey = h.key;
                if (hexView != null) {
                    hexView.ShowHighlight();
                }
            }
        });
        start =true;
    }

    public override void OnEnd() {
        base.OnEnd();
        BobAndClearHighlight();
        hexMapView.ResetHexHeight();
    }

    public override void HandleHexTap(HexModel hexModel, HexView view) {
        stateManager.worldState.PlaceBuildingForCurrent(hexModel.x, hexModel.y, district, building);
        return;
    }

    public override void HandleMapIndicatorTap(HexModel hexModel, HexView view) {}
    
    public override void HandleHold(int x, int y) {}

    public override void HandleHoldEnd() {
        if (start) {
            start = false;
            if (onFirstHoldEnd != null) {
                onFirstHoldEnd();
            }
        }
    }

    public override HexView HexFromModel(HexModel hexModel) {
        HexView view = base.HexFromModel(hexModel);
        // A view loaded later for the highlighted hex is highlighted again as soon as it is
        // created.
        if (hexModel.key  == oldHexKey) {
            view.ShowHighlight();
        }
        return view;
    }

    /// <summary>
    /// Moves the highlight: the old hex is reset and unhighlighted, then the new hex is reset,
    /// highlighted and recorded.
    /// </summary>
    protected override void HandlePlaceBuilding(HexModel hex) {
        ClearHighlight();

        HexView view = hexMapView.HexViewAtIndex(hex.x, hex.y);
        if (view != null) {
            view.Reset();
            view.ShowHighlight();
        }
        oldHexKey = hex.key;
    }

    /// <summary>
    /// Overridden to do nothing, so removal during a move does not bob the hex.
    /// </summary>
    protected override void HandleRemoveBuilding(HexModel hex) {}

    private void ClearHighlight() {
        if (oldHexKey != 0) {
            HexView oldView = hexMapView.HexViewAtIndex(oldHexKey);
            if (oldView != null) {
                oldView.Reset();
                oldView.HideHighlight();
            }
            oldHexKey = 0;
        }
    }

    /// <summary>
    /// Bobs the highlighted hex and hides its highlight 0.2 s later. oldHexKey is cleared at once,
    /// so a second call does nothing.
    /// </summary>
    private void BobAndClearHighlight() {
        if (oldHexKey != 0) {
            HexView oldView = hexMapView.HexViewAtIndex(oldHexKey);
            if (oldView != null) {
                oldView.BobAndReset(false);
                DoAfterDelay(0.2f, ()=>{
                    oldView.HideHighlight();
                });
            }
            oldHexKey = 0;
        }
    }
}
