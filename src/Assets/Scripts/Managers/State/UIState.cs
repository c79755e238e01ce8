/*
 * UIState shows queued notifications one at a time from Update on a timer and holds the selected
 * hex as coordinates that it looks up again in world state on each read. Its selection helpers
 * choose a hex by building, castle, settlement or nearest empty owned hex, and ShowBuildMenu tries
 * them in a set order of preference. StateChangeAggregator collects StateChange objects in a list
 * that callers read with GetChanges and reset with Clear. The change classes pair a
 * StateChangeType with the hex, control point, run, reset or castle data that goes with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UIState : State{
    public event Action<NotificationModel> onShowNotification;
    public event Action<NotificationModel> onHideNotification;
    public event Action<HexModel> onHexSelect;
    public event Action<HexModel> onHexDeselect;
    public event Action signalAchievementNotification;


    /// <summary>
    /// Notifications wait here until Update finds none showing and neither a popup nor the screen
    /// lock blocks them.
    /// </summary>
    private Queue<NotificationModel> notifications;
    private NotificationModel currentNotification;
    /// <summary>
    /// Time.time when the current notification appeared; Update compares it against
    /// NOTIFICATION_DURATION to expire it.
    /// </summary>
    private float lastNotificationTime = 0;

    public int selectedHexX{get; private set;}
    public int selectedHexY{get; private set;}
    /// <summary>
    /// selectedHexX and selectedHexY keep their values after a deselect, so this flag alone decides
    /// whether selectedHex looks them up.
    /// </summary>
    private bool hasSelected = false;
    private bool allowSelection = true;

    /// <summary>
    /// The hex is fetched from world state on every read, so callers get the hex currently stored
    /// at these coordinates, or null when nothing is selected.
    /// </summary>
    public HexModel selectedHex{get{return hasSelected? stateManager.worldState.GetHex(selectedHexX, selectedHexY): null;}}
    public bool screenLock{get{return uiManager.screenLock;}}
    private Queue<AchievementNotificationModel> achievementNotifications;

    public UIState(){
        notifications = new Queue<NotificationModel>();
        achievementNotifications = new Queue<AchievementNotificationModel>();
    }
    
    public override void Initialize(){
        notifications.Clear();
        achievementNotifications.Clear();
        currentNotification = null;
        selectedHexX = 0;
        selectedHexY = 0;
        hasSelected = false;
    }

    public override void Update(){
        if (currentNotification != null){
            // On expiry the current notification is hidden and, if allowed, the next one is shown
            // in the same frame, so queued notifications follow without a gap.
            if (Time.time - lastNotificationTime > Consts.UI.NOTIFICATION_DURATION){
                NotificationModel lastNotification = currentNotification;
                currentNotification = null;
                onHideNotification(lastNotification);
                if (notifications.Count > 0 && !uiManager.popup.showingPopup && !screenLock){
                    currentNotification = notifications.Dequeue();
                    onShowNotification(currentNotification);
                    lastNotificationTime = Time.time;
                }
            }
        }
        else if (notifications.Count > 0 && !uiManager.popup.showingPopup && !screenLock){
            currentNotification = notifications.Dequeue();
            onShowNotification(currentNotification);
            lastNotificationTime = Time.time;
        }

        // The signal fires every frame while achievements are queued and unblocked, until
        // GetAchievementNotification has emptied the queue.
        if (achievementNotifications.Count > 0 && !uiManager.popup.showingPopup && !screenLock && signalAchievementNotification != null){
            signalAchievementNotification();
        }
    }

    public void AddNotification(string text, Sprite sprite){
        // The enqueue runs through DoAfterDelay with a 0.1 second delay rather than immediately.
        DoAfterDelay(.1f, ()=>{
            notifications.Enqueue(new NotificationModel{
                text = text,
                sprite = sprite
            });
        });
    }
    /// <summary>
    /// Reselecting the same coordinates does nothing and raises no events. A different coordinate
    /// deselects first; if world state has no hex there, the selection stays cleared and the camera
    /// centers on the coordinates instead.
    /// </summary>
    public void SelectHex(int x, int y){
        if (!allowSelection) return;
        HexModel lastSelectedHex = selectedHex;
        if (lastSelectedHex == null || lastSelectedHex.x != x || lastSelectedHex.y != y){
            DeselectHex();
            HexModel hex = stateManager.worldState.GetHex(x, y);
            if (hex != null){
                selectedHexX = x;
                selectedHexY = y;
                hasSelected = true;
                if (onHexSelect != null) onHexSelect(hex);
            }
            else{
                uiManager.CenterOnHex(x, y, true);
            }
        }
    }

    //building selections
    //an empty hex has a hex in the state, but the building at that hex (id 0) is null, so selectedHex.playerHex would error
    public bool SelectHexWithBuilding(int district, int building){
        // Takes the first empire hex whose district and building both match.
        PlayerHexModel hex = currentPlayer.empireHexes.Find(h=>h.district == district && h.building == building);
        if (hex != null){
            SelectHex(hex.x, hex.y);
            return true;
        }
        return false;
    }
    public bool SelectHexWithCastle(CastleModel castle){
        HexModel hex = stateManager.worldState.GetCastleHex(castle);
        if (hex != null){
            SelectHex(hex.x, hex.y);
            return true;
        }
        return false;
    }

    public bool SelectSettlement(){
        if (currentPlayer.HasSettlement()){
            SelectHex(currentPlayer.settlementX, currentPlayer.settlementY);
            return true;
        }
        return false;
    }

    public bool SelectEmptyOwnedHex(){
        WorldState worldState = stateManager.worldState;
        int settlementX = currentPlayer.settlementX;
        int settlementY = currentPlayer.settlementY;

        //select closest empty hex to settlement
        int selectHexX = 0;
        int selectHexY = 0;
        // 1000000 acts as a marker for no candidate found; any real candidate's distance replaces
        // it, which is what the check after the loop relies on.
        float bestManhatten = 1000000;
        IEnumerable<HexModel> allHexes = worldState.GetAllHexes();
        foreach(HexModel hex in allHexes){
            // A candidate must pass the placement check for the current player and must hold a
            // player hex that is not a ruin.
            if (worldState.CanPlaceBuildingForCurrent(hex, 1, 0, true) == NoPlacingReason.NONE && hex.playerHex != null && !hex.playerHex.isRuin){
                // The random 0 to 0.5 added here only breaks ties. Whole-number distances differ
                // by at least 1, so a farther hex never wins: distance 2 plus 0.49 still beats
                // distance 3 plus 0.
                float manhatten = Mathf.Abs(hex.x-settlementX) + Mathf.Abs(hex.y-settlementY) + UnityEngine.Random.Range(0, .5f);
                if (manhatten < bestManhatten){
                    selectHexX = hex.x;
                    selectHexY = hex.y;
                    bestManhatten = manhatten;
                }
            }
        }
        if (bestManhatten != 1000000){
            SelectHex(selectHexX, selectHexY);
            return true;
        }
        return false;
    }

    /// <summary>
    /// With a district purchasable or requested, the order is empty hex, then settlement, then
    /// improvable district. Otherwise it is improvable district, then empty hex, then settlement.
    /// Each step runs only if the one before found nothing.
    /// </summary>
    public void ShowBuildMenu(bool tryBuildDistrict){
        if (stateManager.worldState.economy.CanPurchaseADistrict() || tryBuildDistrict){
            //if you're making a district, make sure you always zoom in to find space
            //start with an empty hex
            if (SelectEmptyOwnedHex()) return;
            //run out of empty hexes, try settlement
            if (SelectSettlement()) return;
            //everything is full and imporvable, improve next building
            SelectHighestImprovableDistrict();
        } else {
            //improve next building
            if (SelectHighestImprovableDistrict()) return;
            //nothing to improve, try an empty hex
            if (SelectEmptyOwnedHex()) return;
            //everything is built and no hexes are available, zoom to settlement
            SelectSettlement();
        }
    }

    private bool SelectHighestImprovableDistrict(){
        // Economy index d maps to district d + 1, building 0. For example, d = 12 checks
        // CanBeImproved(12) and then looks for district 13, so districts are tried from 13 down to
        // 1.
        for (int d = 12; d >= 0; d--){
            if (stateManager.worldState.economy.CanBeImproved(d) && SelectHexWithBuilding(d + 1, 0))
                return true;
        }
        return false;
    }

    public void DeselectHex(){
        if (hasSelected && onHexDeselect != null){
            // The hex is read before the flag is cleared, because selectedHex returns null once
            // hasSelected is false.
            HexModel lastSelectedHex = selectedHex;
            hasSelected = false;
            onHexDeselect(lastSelectedHex);
        }
    }
    public bool IsCastleSelected(CastleModel castle){
        HexModel selectedHex = this.selectedHex;
        // Castles are matched by id, not by reference.
        return selectedHex != null && selectedHex.castle != null && selectedHex.castle.id == castle.id;
    }
    public bool IsBuildingSelected(int district, int building){
        HexModel selected = selectedHex;
        return selected != null && selected.playerHex != null && selected.playerHex.district == district && selected.playerHex.building == building;
    }

    public void EnableSelection(){
        allowSelection = true;
    }
    /// <summary>
    /// Disabling also clears any current selection, and SelectHex ignores calls until
    /// EnableSelection.
    /// </summary>
    public void DisableSelection(){
        allowSelection = false;
        DeselectHex();
    }

    public void AddAchievementNotification(AchievementNotificationModel achievement){
        achievementNotifications.Enqueue(achievement);
    }

    /// <summary>
    /// Returns null on an empty queue instead of throwing.
    /// </summary>
    public AchievementNotificationModel GetAchievementNotification(){
        if (achievementNotifications.Count == 0)
            return null;
        return achievementNotifications.Dequeue();
    }
}

public abstract class StateChange{
    //set this to true to make it queue after the current state change
    public bool handled = false;
    public abstract StateChangeType type {get;}
}
public class StateChangeAggregator{
    /// <summary>
    /// Holds the changes recorded since the last Clear, in the order they were queued.
    /// </summary>
    private List<StateChange> currentChanges;


    public StateChangeAggregator(){
        currentChanges = new List<StateChange>();
    }
    private void Queue(StateChange change){
        currentChanges.Add(change);
    }
    public List<StateChange> GetChanges(){
        // Returns the live list, not a copy. Because Clear swaps in a new list, a list obtained
        // before Clear keeps its items.
        return currentChanges;
    }
    public void Clear(){
        // A new list is allocated only when something was queued, so clearing an empty aggregator
        // costs nothing.
        if (currentChanges.Count > 0)
            currentChanges = new List<StateChange>();
    }
    
    /// <summary>
    /// Changes with no payload are built as StateChange2 objects carrying only their type.
    /// </summary>
    public void PremiumChange(){
        Queue(new StateChange2(StateChangeType.PREMIUM_CHANGE));
    }
    public void PlaceBuilding(HexModel hex){
        Queue(new HexChange(StateChangeType.BUILDING_PLACE, hex));
    }
    public void UpgradeBuilding(HexModel hex){
        Queue(new HexChange(StateChangeType.BUILDING_UPGRADE, hex));
    }
    public void RemoveBuilding(HexModel hex){
        Queue(new HexChange(StateChangeType.BUILDING_REMOVE, hex));
    }
    /// <summary>
    /// lastCount is stored as the hex's control point count before the change, exposed as
    /// oldControlPoints.
    /// </summary>
    public void ControlPointChange(HexModel hex, int lastCount, bool ownershipChange){
        Queue(new ControlPointChange(hex, lastCount, ownershipChange));
    }
    public void RunOccured(PlayerModel player, RunSummaryModel run){
        Queue(new RunOccured(player, run));
    }
    public void CanRunAgain(){
        Queue(new StateChange2(StateChangeType.CAN_RUN_AGAIN));
    }
    public void HexReset(List<HexModel> hexes){
        Queue(new HexReset(hexes));
    }
    public void CastleCountChange(CastleModel castle, bool gained){
        Queue(new CastleChange(castle, gained));
    }
    public void HeartChange(){
        Queue(new StateChange2(StateChangeType.HEART_CHANGE));
    }
}
public class HexChange : StateChange2{
    public HexModel hex{get; private set;}

    public HexChange(StateChangeType type, HexModel hex) : base(type){
        this.hex = hex;
    }
}
/// <summary>
/// A HexChange of type CONTROL_POINTS_CHANGE that also records the previous count and whether
/// ownership changed.
/// </summary>
public class ControlPointChange : HexChange{
    public int oldControlPoints{get; private set;}
    public bool ownershipChange{get; private set;}
    public ControlPointChange(HexModel hex, int oldControlPoints, bool ownershipChange) : base(StateChangeType.CONTROL_POINTS_CHANGE, hex){
        this.oldControlPoints = oldControlPoints;
        this.ownershipChange = ownershipChange;
    }
}

/// <summary>
/// When a player runs around the world, they may have made changes like new control points, deleted enemy buildings, and changed
/// castle ownership. The client handles unit runs, including spawning the units returning from battle and placing new control points.
/// However for the other player's runs the client needs to update the data before the media can play. Specifically before the media
/// plays, the client needs to know all of the control points, castles, and enemy buildings deleted.
/// 
/// The run summary is run information that the player needs to know in order to understand.
/// </summary>
public class RunOccured : StateChange{
    /// <summary>
    /// The player and run summary are stored as given, so listeners read the same objects the
    /// caller passed in.
    /// </summary>
    public RunOccured(PlayerModel player, RunSummaryModel run){
        this.player = player;
        this.run = run;
    }
    public override StateChangeType type{
        get{return StateChangeType.RUN_OCCURED;}
    }
    public PlayerModel player{get; private set;}
    public RunSummaryModel run{get; private set;}
}

public class HexReset : StateChange{
    public HexReset(List<HexModel> hexes){
        // The caller's list is stored as is, so later changes to that list show up here.
        resetHexes = hexes;
    }
    public override StateChangeType type{
        get{return StateChangeType.HEX_RESET;}
    }
    public List<HexModel> resetHexes{get; private set;}
}
public class CastleChange : StateChange{
    /// <summary>
    /// gained tells whether the castle count went up (true) or down (false).
    /// </summary>
    public CastleChange(CastleModel castle, bool gained){
        this.castle = castle;
        this.gained = gained;
    }
    public override StateChangeType type{
        get{return StateChangeType.CASTLE_COUNT_CHANGE;}
    } 
    public CastleModel castle{get; private set;}
    public bool gained{get; private set;}
}
