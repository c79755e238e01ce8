/*
 * Holds the client-side map state: hexes keyed by HexModel.Key, the known players, and which
 * players' empires are currently drawn onto those hexes. Hexes arrive in square tiles through
 * SetWorldHexTile or from a saved WorldHexesModel. Players are added, shown, hidden and removed
 * through the player methods. Showing an empire points each loaded hex at the owner's
 * PlayerHexModel. Hiding it clears the hex or falls back to the current player's claim. Hexes of a
 * shown empire that are not loaded yet are queued, and SetWorldHexTile attaches them as tiles
 * arrive, checking only the current player's claims; callers get a callback for each hex whose
 * owner changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldModel
{
    /// <summary>
    /// Keyed by HexModel.Key(x, y); SaveWorldHexes hands out this same dictionary object.
    /// </summary>
    public Dictionary<int, HexModel> hexModels {get;private set;}

    private Dictionary<string, PlayerModel> players = new Dictionary<string, PlayerModel>();
    /// <summary>
    /// User ids whose empire hexes are attached to the loaded HexModels; the show and hide methods
    /// keep it a subset of the keys of players.
    /// </summary>
    private HashSet<string> shownPlayers = new HashSet<string>();

    private PlayerModel _currentPlayer = null;
    public PlayerModel currentPlayer { get { return _currentPlayer; } }

    /// <summary>
    /// Holds only the most recently added non-current player; adding another one replaces it.
    /// </summary>
    private PlayerModel _nonCurrentPlayer = null;
    public PlayerModel nonCurrentPlayer { get { return _nonCurrentPlayer; } }

    /// <summary>
    /// Keys of a shown empire's hexes that were not loaded when it was shown; SetWorldHexTile
    /// removes each key once it attaches the current player's claim.
    /// </summary>
    private List<int> missingCurrentPlayerHexes = new List<int>();

    /// <summary>
    /// Loaded tile coordinates stored as "tileX:tileY" strings, e.g. tile (3, -1) is "3:-1".
    /// </summary>
    private HashSet<String> isTilePresent = new HashSet<String>();

    public WorldModel()
    {
        hexModels = new Dictionary<int, HexModel>();
    }

    /// <summary>
    /// Returns to the freshly constructed state; no position callbacks are raised for the dropped
    /// hexes.
    /// </summary>
    public void Reset()
    {
        players.Clear();
        shownPlayers.Clear();
        _currentPlayer = null;
        _nonCurrentPlayer = null;
        missingCurrentPlayerHexes.Clear();
        isTilePresent.Clear();

        hexModels.Clear();
    }

    // static data

    public HexModel GetHex(int x, int y){
         // Returns null when the hex's tile has not been loaded.
         hexModels.TryGetValue (HexModel.Key(x,y), out HexModel hexModel);
         return hexModel;
    }

    /// <summary>
    /// Coverage above 0.2 turns the hex into water. Anything at or below it, e.g. exactly 0.2,
    /// marks the hex as coast and leaves its terrain type unchanged.
    /// </summary>
    public void NotifyHexWaterCoverage(HexModel hexModel, float waterCoverage){
         var isWater = waterCoverage > 0.2f;
         hexModel.isCoast = !isWater;
         if (isWater) {
             hexModel.terrainType = TerrainType.Water;
         }
    }

    public void AddSettlement(HexModel hex)
    {
        // A settlement is the castle in the stronghold district, the same pair AddBuilding checks
        // before registering it with the current player.
        AddBuilding(hex, Districts.Stronghold, StrongholdBuildings.CASTLE);
    }

    /// <summary>
    /// Does nothing for hexes without a player hex; a castle's position is stored on currentPlayer,
    /// so currentPlayer must be set when one is placed.
    /// </summary>
    public void AddBuilding(HexModel hex, int district, int building)
    {
        if(hex.playerHex != null){
            hex.playerHex.district = district;
            hex.playerHex.building = building;
            hex.playerHex.isRuin = false;

            var isSettlement = district == Districts.Stronghold && building == StrongholdBuildings.CASTLE;
            if (isSettlement) {
                currentPlayer.SetSettlement(hex.x, hex.y);
            }
        }
    }

    public void RemoveBuilding(HexModel hex)
    {
        if(hex.playerHex != null){

            var isSettlement = hex.playerHex.IsSettlement();
            if (isSettlement) {
                currentPlayer.ClearSettlement();
            }

            // District -1 and building 0 are the same empty values AddCP gives a newly created
            // claim.
            hex.playerHex.district = -1;
            hex.playerHex.building = 0;
            hex.playerHex.isRuin = false;
        }
    }

    /// <summary>
    /// Returns false for an unknown user id without changing anything.
    /// </summary>
    public bool AddCP(string userId, int x, int y, int CP)
    {
        if (players.TryGetValue(userId, out PlayerModel player))
        {
            return AddCP(player, x, y, CP);
        }
        return false;
    }
    /// <summary>
    /// Adds CP, which may be negative, to the player's claim on hex (x, y). Returns true when a new
    /// claim was attached to a loaded hex, or when a claim was dropped because its CP fell to zero
    /// or below. Example: a claim with CP 3 given -5 ends at -2; it is removed from empireHexes
    /// and, if shown on the hex, unlinked from it.
    /// </summary>
    public bool AddCP(PlayerModel player, int x, int y, int CP)
    {
        var key = HexModel.Key(x, y);
        if (hexModels.TryGetValue(key, out HexModel hexModel)
            && hexModel.playerHex != null
            && hexModel.playerHex.ownerId == player.userId)
        {
            hexModel.playerHex.CP += CP;
            if (hexModel.playerHex.CP <= 0)
            {
                player.empireHexes.Remove(hexModel.playerHex);
                hexModel.playerHex = null;
                return true;
            }
            return false;
        }

        // Reached when the hex is not loaded, has no player hex, or shows another owner, so the
        // change is still recorded in the player's own list.
        var pHex = player.empireHexes.Find(h => h.x == x && h.y == y);
        if (pHex != null)
        {
            pHex.CP += CP;
            if (pHex.CP <= 0)
            {
                player.empireHexes.Remove(pHex);
                return true;
            }
        }
        else
        {
            pHex = new PlayerHexModel() { x = x, y = y, ownerId = player.userId, district = -1, building = 0, CP = CP };
            player.empireHexes.Add(pHex);
            // The new claim is only displayed on a loaded, unclaimed hex; a hex showing another
            // player keeps that owner.
            if (hexModel != null && hexModel.playerHex == null)
            {
                hexModel.playerHex = pHex;
                return true;
            }
        }

        return false;
    }

    public void LoadWorldHexes(WorldHexesModel world)
    {
        // Replaces the tile set but merges hexes into the existing dictionary, so earlier hexes
        // stay unless a loaded hex has the same key.
        this.isTilePresent = new HashSet<string>(world.isTilePresent);
        foreach (var hex in world.hexModels.Values)
        {
            hexModels[hex.key] = hex;
        }
    }

    public WorldHexesModel SaveWorldHexes()
    {
        // The hex dictionary is passed by reference, while the tile set is copied into a list.
        var world = new WorldHexesModel()
        {
            isTilePresent = new List<string>(this.isTilePresent),
            hexModels = hexModels
        };
        return world;
    }

    public void SetWorldHexTile(int tileSize, int tileX, int tileY, HexModel[,] grid)
    {
        isTilePresent.Add(tileX + ":" + tileY);

        // Decided once per tile: only when the current player's empire is shown and some of its
        // hexes were left unattached.
        var overrideMissingHexes = this._currentPlayer != null && shownPlayers.Contains(_currentPlayer.userId) && missingCurrentPlayerHexes.Count > 0;

        for (var x0 = 0; x0 < tileSize; x0++)
        {
            for (var y0 = 0; y0 < tileSize; y0++)
            {
                // Tile coordinates become world hex coordinates, e.g. tileSize 16, tileX 2 and x0
                // 3 give x 35.
                var x = tileX * tileSize + x0;
                var y = tileY * tileSize + y0;
                var key = HexModel.Key(x, y);
                var hexModel = grid[x0,y0];
                // Replaces any hex already stored under this key with the grid's instance.
                hexModels[key] = hexModel;

                if (overrideMissingHexes)
                {
                    var pHex = _currentPlayer.empireHexes.Find(h => h.x == x && h.y == y);
                    if (pHex != null)
                    {
                        hexModel.playerHex = pHex;
                        // Once the list is empty, later tiles skip this search entirely.
                        missingCurrentPlayerHexes.Remove(key);
                    }
                }
            }
        }
    }

    public bool IsWorldHexTilePresent(int tileX, int tileY)
    {
        return isTilePresent.Contains(tileX + ":" + tileY);
    }

    // players

    public PlayerModel GetPlayer(string userId)
    {
        if (players.TryGetValue(userId, out PlayerModel player))
        {
            return player;
        }
        return null;
    }

    public void AddCurrentPlayer(PlayerModel player, bool showEmpire = false, Action<HexModel> positionChange = null)
    {
        AddPlayer(player, isCurrent: true, showEmpire, positionChange);
    }

    /// <summary>
    /// Refuses a duplicate user id, logging an error instead of replacing the stored player.
    /// </summary>
    public void AddPlayer(PlayerModel player, bool isCurrent = false, bool showEmpire = false, Action<HexModel> positionChange = null)
    {
        if (players.TryGetValue(player.userId, out var _))
        {
            Debug.LogError("[WorldModel] player " + player.userId + " is being added but is already present");
            return;
        }

        _AddPlayer(player, isCurrent, showEmpire, positionChange);
    }

    /// <summary>
    /// For a known user id, the stored player object is shown rather than the argument, and only if
    /// it is not shown yet. An unknown player is added as non-current and shown.
    /// </summary>
    public void AddPlayerAndShow(PlayerModel player, Action<HexModel> positionChange = null)
    {
        if (players.TryGetValue(player.userId, out PlayerModel oldPlayer))
        {
            if (!shownPlayers.Contains(player.userId))
            {
                _ShowEmpire(oldPlayer, positionChange);
            }
        }
        else
        {
            _AddPlayer(player, isCurrent: false, showEmpire: true, positionChange);
        }
    }

    /// <summary>
    /// Fills the current or non-current slot, then attaches the empire right away when showEmpire
    /// is set.
    /// </summary>
    void _AddPlayer(PlayerModel player, bool isCurrent, bool showEmpire, Action<HexModel> positionChange)
    {
        players[player.userId] = player;
        if (isCurrent)
        {
            _currentPlayer = player;
        }
        else
        {
            _nonCurrentPlayer = player;
        }

        if (showEmpire)
        {
            _ShowEmpire(player, positionChange);
        }
    }

    public void RemovePlayer(string playerId, Action<HexModel> positionChange = null)
    {
        if (players.TryGetValue(playerId, out PlayerModel player))
        {
            _RemovePlayer(player, positionChange);
        }
    }

    public void RemovePlayer(PlayerModel player, Action<HexModel> positionChange = null)
    {
        if (!players.ContainsKey(player.userId))
            return;
        _RemovePlayer(player, positionChange);
    }

    void _RemovePlayer(PlayerModel player, Action<HexModel> positionChange = null)
    {
        // Hiding comes before removal because _HideEmpire(string) reads players[userId] and would
        // throw once the entry is gone.
        if (shownPlayers.Contains(player.userId))
        {
            _HideEmpire(player.userId, positionChange);
        }

        players.Remove(player.userId);

        if (this._currentPlayer == player)
        {
            this._currentPlayer = null;
        }

        if (this._nonCurrentPlayer == player)
        {
            this._nonCurrentPlayer = null;
        }
    }

    public void RemoveNonCurrentPlayers(Action<HexModel> positionChange = null)
    {
        // Iterates a copy because _RemovePlayer removes entries from players, which would break
        // enumeration of the live dictionary.
        foreach(var p in new List<PlayerModel>(players.Values))
        {
            if (p != currentPlayer)
            {
                _RemovePlayer(p, positionChange);
            }
        }
    }


    public void ShowOnlyCurrentEmpire(Action<HexModel> positionChange)
    {
        // Iterates a copy since _HideEmpire removes ids from shownPlayers; with no current player,
        // every empire is hidden.
        var oldEmpires = new List<string>(shownPlayers);
        foreach (var userId in oldEmpires)
        {
            if (currentPlayer == null || userId != currentPlayer.userId)
            {
                _HideEmpire(userId, positionChange);
            }
        }
        if (currentPlayer != null && !shownPlayers.Contains(currentPlayer.userId))
        {
            _ShowEmpire(currentPlayer, positionChange);
        }
    }

    public void ShowOnlyCurrentAndOtherEmpire(PlayerModel other, Action<HexModel> positionChange)
    {
        if(other == null){
            ShowOnlyCurrentEmpire(positionChange);
            return;
        }

        var oldEmpires = new List<string>(shownPlayers);
        foreach (var userId in oldEmpires)
        {
            if (currentPlayer == null || userId != currentPlayer.userId)
            {
                if (userId != other.userId)
                {
                    _HideEmpire(userId, positionChange);
                }
            }
        }
        if (currentPlayer != null && !shownPlayers.Contains(currentPlayer.userId))
        {
            _ShowEmpire(currentPlayer, positionChange);
        }
        // An unknown other is added through AddPlayerAndShow, which also makes it
        // nonCurrentPlayer.
        AddPlayerAndShow(other, positionChange);
    }

    public void HideAllEmpires(Action<HexModel> positionChange)
    {
        var oldEmpires = new List<string>(shownPlayers);
        foreach (var userId in oldEmpires)
        {
            _HideEmpire(userId, positionChange);
        }
    }

    public void HideEmpire(PlayerModel player, Action<HexModel> positionChange)
    {
        // Uses the given object directly without checking that it is in players.
        if (!shownPlayers.Contains(player.userId))
            return;
        _HideEmpire(player, positionChange);
    }

    public void HideEmpire(string userId, Action<HexModel> positionChange)
    {
        // Ignores ids that are not shown or were never added.
        if (shownPlayers.Contains(userId) &&
            players.TryGetValue(userId, out var player)){
            _HideEmpire(player, positionChange);
        }
    }

    public void ShowEmpire(PlayerModel player, Action<HexModel> positionChange)
    {
        if (!players.ContainsKey(player.userId))
        {
            Debug.LogError("[WorldModel] Can't show player empire: player is not added to the world model");
            return;
        }
        if (shownPlayers.Contains(player.userId))
            return;
        _ShowEmpire(player, positionChange);
    }

    void _ShowEmpire(PlayerModel player, Action<HexModel> positionChange)
    {
        // Marks the player shown, then links each loaded hex to its claim and reports it; keys of
        // unloaded hexes are queued for SetWorldHexTile.
        shownPlayers.Add(player.userId);
        foreach (var pHex in player.empireHexes)
        {
            HexModel hex;
            var key = pHex.key;
            if (this.hexModels.TryGetValue(key, out hex))
            {
                hex.playerHex = pHex;
                positionChange?.Invoke(hex);
            }
            else
            {
                missingCurrentPlayerHexes.Add(key);
            }
        }
    }

    void _HideEmpire(string userId, Action<HexModel> hexChange)
    {
        _HideEmpire(players[userId], hexChange);
    }

    void _HideEmpire(PlayerModel player, Action<HexModel> hexChange)
    {
        // Each hex showing this player falls back to the current player's matching claim when the
        // current player is another shown player, otherwise to null; every changed hex is passed
        // to the callback.
        shownPlayers.Remove(player.userId);
        var setCurrentPlayerHexes = currentPlayer != null && currentPlayer.userId != player.userId && shownPlayers.Contains(currentPlayer.userId);
        foreach (var hex in new List<HexModel>(hexModels.Values))
        {
            if (hex.playerHex != null && hex.playerHex.ownerId == player.userId)
            {
                var key = hex.key;
                if (setCurrentPlayerHexes)
                {
                    // the current player may not own this hex, in which case it is cleared
                    var pHex = currentPlayer.empireHexes.Find(h => h.x == hex.x && h.y == hex.y);
                    hex.playerHex = pHex;
                }
                else
                {
                    hex.playerHex = null;
                }
                hexChange?.Invoke(hex);
            }
        }
    }
}
