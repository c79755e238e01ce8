using UnityEngine;

/// <summary>
/// Default map mode, where taps collect resources, open chests, start tutorials, show popups or
/// select hexes, and a long press on an owned building begins moving it. HandleHexTap checks cases
/// in a fixed order and acts on the first match, so a hex with stored science is collected before
/// any other check. The indicator tap handles only science and chests. The barbarian tutorial is
/// shown once, as three chained advisor messages.
/// </summary>
public class NormalMapController : HexMapController {
    /// <summary>
    /// Shown when a closed chest is tapped, either on the hex or on its indicator.
    /// </summary>
    const string CHEST_ADVISOR_TEXT = "Claim the contents of this chest by tapping START and running through the hex it sits on.";
    public NormalMapController() { }
    public override void OnStart() {
        base.OnStart();
    }
    public override void OnEnd() {
        base.OnEnd();
    }
    public override void HandleHexTap(HexModel hexModel, HexView view) {
        // Collecting stored science takes priority and ends the tap, so nothing is selected on
        // that tap.
        if (hexModel.playerHex != null && hexModel.playerHex.HasStoredScience()) {
            stateManager.worldState.CollectScience(hexModel.playerHex);
            return;
        }

        if (hexModel.playerHex != null && hexModel.playerHex.IsSettlement()) {
            TryTapSelection(hexModel, view);
        } else if (hexModel.castle != null && !uiManager.isInTutorial) {
            TryTapSelection(hexModel, view);
        } else if (hexModel.barbarian != null) {
            if (!uiManager.isInTutorial) {
                // The flag check means the barbarian tutorial appears only the first time it is
                // tapped outside the tutorial. Barbarian hexes are never selected.
                if (!currentPlayer.flags.tutorialFlags.Contains(TutorialFlags.SEEN_BARBARIAN_CAMP_1)) {
                    ShowBarbarianCampTutorial1();
                }
            }
        } else if (hexModel.chest != null) {
            // Marks the chest as explained and stops its indicator bouncing. An open chest is
            // collected, and a closed one only shows the advisor text.
            hexModel.chest.isExplained = true;
            CircleMapIndicatorView chestMapIndicator = view.GetMapIndicator<CircleMapIndicatorView>();
            if (chestMapIndicator != null) {
                chestMapIndicator.bounce = false;
            }
            if (hexModel.chest.isOpen) {
                stateManager.worldState.CollectChest(hexModel);
            } else {
                uiManager.AdvisorMessage(CHEST_ADVISOR_TEXT);
            }
        } else if (hexModel.playerHex != null && !hexModel.playerHex.isRuin) {
            int d = hexModel.playerHex.district;
            int b = hexModel.playerHex.building;
            // District 0 with building 1 opens the era popup, and with building 3 opens the
            // premium shop. Other buildings are selectable when present, though building 3 also
            // needs this district's building 0. An empty owned hex is selectable only if building
            // 1 of district 0 could be placed there.
            if (d == 0 && b == 1 ) {
                uiManager.popup.ShowPopup(store.eraPopup);
            } else if (d == 0 && b == 3) {
                PremiumShopPopupController.ShowPremiumShop("shop-building");
            } else if (hexModel.playerHex.HasBuilding() && (hexModel.playerHex.building != 3 || stateManager.worldState.HasBuilding(d,0))) {
                TryTapSelection(hexModel, view);
            } else if (stateManager.worldState.CanPlaceBuildingForCurrent(hexModel, 1, 0, true) == NoPlacingReason.NONE) {
                TryTapSelection(hexModel, view);
            }
        }
    }

    public override void HandleMapIndicatorTap(HexModel hexModel, HexView view) {
        if (hexModel.playerHex != null && hexModel.playerHex.HasStoredScience()) {
            stateManager.worldState.CollectScience(hexModel.playerHex);
            return;
        }

        if (hexModel.chest != null) {
            hexModel.chest.isExplained = true;
            CircleMapIndicatorView chestMapIndicator = view.GetMapIndicator<CircleMapIndicatorView>();
            if (chestMapIndicator != null) {
                chestMapIndicator.bounce = false;
            }
            if (hexModel.chest.isOpen) {
                stateManager.worldState.CollectChest(hexModel);
            } else {
                uiManager.AdvisorMessage(CHEST_ADVISOR_TEXT);
                // When Consts.DEBUG is set, tapping the indicator of a closed chest also opens it.
                if (Consts.DEBUG) {
                    stateManager.worldState.OpenChest(hexModel);
                }
            }
        }
    }

    public override void HandleHold(int x, int y) {
        HexView view = hexMapView.HexViewAtIndex(x,y);
        // Only a hex owned by the current player with a building starts move mode. Finishing or
        // cancelling returns the UI to NormalRootController.
        if (view != null && view.hexModel.playerHex != null && view.hexModel.playerHex.ownerId == currentPlayer.userId && view.hexModel.playerHex.HasBuilding()) {
            PlayerHexModel hex = view.hexModel.playerHex;
            uiManager.SwitchToPlaceBuilding(new PlaceBuildingDescriptor {
                district = hex.district,
                building = hex.building,
                canConfirmRightAway = false,
                canCancel = true,
                isMove = true,
                showTopIndication = true,
                onFinish = uiManager.SwitchMode<NormalRootController>,
                onCancel = uiManager.SwitchMode<NormalRootController>
            });
        }
    }

    public override void HandleHoldEnd() {}
    
    private void ShowBarbarianCampTutorial1() {
        // The flag is added before the first message so the sequence cannot start again. Each
        // message's callback shows the next one.
        currentPlayer.flags.tutorialFlags.Add(TutorialFlags.SEEN_BARBARIAN_CAMP_1);
        uiManager.AdvisorMessage("Barbarians are invading! Help drive them out by tapping START and running through their camp before time runs out.", ShowBarbarianCampTutorial2);
    }

    private void ShowBarbarianCampTutorial2() {
        uiManager.AdvisorMessage("The number on the shield, shows how many barbarian troops are left to defeat.", ShowBarbarianCampTutorial3);
    }

    private void ShowBarbarianCampTutorial3() {
        uiManager.AdvisorMessage("You cannot defeat the barbarians alone! Other players can also help attack them. The more advanced your empire is, the more effective your assaults will be.");
    }
}
