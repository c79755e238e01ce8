/*
 * Connects the district scroll bar to the economy and to hex selection. For each structure, the
 * constructor shows or hides that district's option as its structure count becomes non-zero or
 * zero, and it toggles the option's notification from canBuy. It also checks once a second whether
 * an extra district can be bought. Selecting a hex then moves the bar's highlight.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DistrictScrollController : RAEObject, DistrictScrollDelegate {

    DistrictScrollView view;

    public DistrictScrollController(DistrictScrollView view) {
        this.view = view;
        view.Setup(this);

        foreach (var structure in stateManager.worldState.economy.GetStructures())
        {
            var s = structure;
            structure.reactStructureCount.Select(c => !c.IsZero).DistinctUntilChanged().Subscribe((bool isAvailable) =>
            {
                if (isAvailable)
                {
                    view.ShowDistrict(s.rank);
                }
                else
                {
                    view.HideDistrict(s.rank);
                }
            }).AddTo(view.gameObject); ;
            structure.canBuy.Subscribe((bool canBuy) =>
            {
                view.ShowCanBuy(s.rank, canBuy);
            }).AddTo(view.gameObject);

            // Each loop iteration starts another one-second interval, so the check runs once per
            // structure every second.
            Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe((_) =>
            {
                UpdateExtraDistrict();
            }).AddTo(view.gameObject);

            UpdateExtraDistrict();
        }

        stateManager.uiState.onHexSelect += HandleHexSelect;
    }

    // DistrictScrollDelegate

    void DistrictScrollDelegate.HandleDistrictClick(int rank) {
        // Option indices are zero-based ranks while districts are one-based, so rank 0 selects
        // district 1's hex with building 0.
        stateManager.uiState.SelectHexWithBuilding(rank + 1, 0);
    }

    // DistrictScrollDelegate

    void DistrictScrollDelegate.HandleExtraBuildingClick() {
        stateManager.uiState.ShowBuildMenu(true);
    }

    void HandleHexSelect(HexModel hex) {
        if (hex.playerHex != null) {
            // Empty hexes and the government hex highlight the extra option (-1); any other hex
            // highlights its district's rank.
            if (!hex.playerHex.HasBuilding() || hex.playerHex.IsGovernment()) {
                view.ShowSelected(-1, true);
            }
            else {
                view.ShowSelected(hex.playerHex.district - 1, true);
            }
        }
    }

    void UpdateExtraDistrict() {
        if (stateManager.worldState.economy.CanPurchaseADistrict()) {
            view.ShowCanPurchaseDistrict();
        }
        else {
            view.ShowCantPurchaseDistrict();
        }
    }
}
