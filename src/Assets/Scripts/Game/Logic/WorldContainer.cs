/*
 * Keeps the client-side game state for the map and the current player on top of a WorldModel, and
 * records each visible mutation as StateChange entries in a StateChangeAggregator that callers
 * read with GetChanges and empty with ClearChanges. Server data arrives through the hex-tile,
 * castle and player loaders. Player, empire and building operations forward to the world model and
 * gather the touched hexes through callbacks into one HexReset per call. A run is first turned
 * into a RunSummaryModel by ProcessHexRun, which only reads the world, and ApplyRunEffects then
 * replays the per-hex battles to move control points, capture castles and open chests. Premium,
 * hearts and the run cooldown live on the current player and are settled against GameDesign
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRISAREN.Tutorial;
using UnityEngine;

public class WorldContainer : RAEObject
{
    /// <summary>
    /// Collects the StateChange records produced by the mutating methods; only ClearChanges or
    /// Reset empty it, so records pile up between reads.
    /// </summary>
    private StateChangeAggregator changes;
    private WorldModel world;
    /// <summary>
    /// Server-sent tiles keyed as "tileX:tileY", e.g. tile (3, -1) is stored under "3:-1";
    /// IsHexTilePresent and AddCrates read this map.
    /// </summary>
    private Dictionary<string, HexTileModel> hexTiles;

    public WorldContainer()
    {
        world = new WorldModel();
        hexTiles = new Dictionary<string, HexTileModel>();
        changes = new StateChangeAggregator();
    }
    
    /// <summary>
    /// Most methods below dereference this without a null check; only Update and GetRunCooldown
    /// test it for null.
    /// </summary>
    public PlayerModel currentPlayer { get { return world.currentPlayer; } }
    public PlayerModel nonCurrentPlayer { get { return world.nonCurrentPlayer; } }
    
    // clear all states
    public void Reset()
    {
        world.Reset();
        // Clearing the tiles lets the same tile keys be added again, since SetHexTile uses
        // Dictionary.Add.
        hexTiles.Clear();
        changes.Clear();
    }

    public void Update()
    {
        // Ends the cooldown once the remaining time from GetRunCooldown is zero or below, which
        // also records CanRunAgain through CancelRunCooldown.
        if (currentPlayer != null && currentPlayer.UnderRunCooldown && GetRunCooldown() <= 0)
        {
            CancelRunCooldown();
        }
        // continue generating hearts while game is running
        if (currentPlayer != null && currentPlayer.heart != GameDesign.design.maxHeart && seconds - currentPlayer.lastHeartDate > GameDesign.design.hourPerHeart * 3600f)
        {
            // Counts whole heart periods since lastHeartDate: with hourPerHeart 2 the period is
            // 7200 s, so 17000 s elapsed gives n = 2. The block only runs while heart differs from
            // maxHeart, so time spent at full hearts keeps adding up and can be paid out at once
            // after a heart is spent.
            int n = (int)((seconds - currentPlayer.lastHeartDate) / (GameDesign.design.hourPerHeart * 3600f));
            currentPlayer.AddHeart(n);
            // Advancing lastHeartDate by whole periods instead of setting it to now keeps the
            // partial period: in the example it moves 14400 s forward, and the leftover 2600 s
            // still count toward the next heart.
            if (n > 0)
                currentPlayer.lastHeartDate += (long)(n * GameDesign.design.hourPerHeart * 3600f); // trying to do better tracking than just assigning curr time
            changes.HeartChange();
        }
    }

    public void ClearChanges()
    {
        changes.Clear();
    }
    
    // return the changes since last changedState true
    public List<StateChange> GetChanges()
    {
        return changes.GetChanges();
    }

    public void LoadWorldHexes(WorldHexesModel model)
    {
        world.LoadWorldHexes(model);
    }

    public WorldHexesModel SaveWorldHexes()
    {
        return world.SaveWorldHexes();
    }

    // must be set before players are added
    public void SetWorldHexesInHexTile(int tileSize, int tileX, int tileY, HexModel[,] grid)
    {
        world.SetWorldHexTile(tileSize, tileX, tileY, grid);
    }

    public bool IsWorldHexTilePresent(int tileX, int tileY)
    {
        return world.IsWorldHexTilePresent(tileX, tileY);
    }

    public bool IsHexTilePresent(int tileX, int tileY)
    {
        // Uses the same "x:y" key format as SetHexTile.
        return this.hexTiles.ContainsKey(tileX + ":" + tileY);
    }

    // this is received from the server
    public void SetHexTile(int tileX, int tileY, HexTileModel tile)
    {
        // Places each server castle on its hex; castles outside the loaded grid, on hexes with a
        // player building, or on water are dropped.
        foreach (CastleModel castle in tile.castles)
        {
            HexModel hex = world.GetHex(castle.x, castle.y);
            if (hex == null)
                continue;

            // don't override player-owned hexes, and no castles on water
            if (hex.playerHex != null && hex.playerHex.HasBuilding())
                continue;

            if (hex.terrainType == TerrainType.Water)
                continue;

            CastleModel weGoWithThisCastleInstance;
            // Ownership is matched by name: a castle of the current player is swapped for the
            // matching instance from currentPlayer.castles, so later ownership changes act on the
            // object held in the player's list.
            if (castle.ownerName != currentPlayer.name)
            {
                weGoWithThisCastleInstance = castle;
            }
            else
            {
                // When current player is the owner, we need to use the reference in currentPlayer to trigger the correct updates
                CastleModel foundCastle = currentPlayer.castles.Find(c => { return c.x == castle.x && c.y == castle.y; });
                if (foundCastle != null)
                {
                    weGoWithThisCastleInstance = foundCastle;
                }
                else
                {
                    Debug.LogError("[WorldContainer] Shouldn't happen");
                    weGoWithThisCastleInstance = castle;
                }
            }

            hex.castle = weGoWithThisCastleInstance;
            // A castle landing on a chest hex displaces the chest; AddChestNearSettlement then
            // places a new one near the current player's settlement, if there is one.
            if (hex.chest != null)
            {
                hex.chest = null;
                AddChestNearSettlement();
            }
        }
        // Forest markers are optional in the tile, and a hex that holds a castle is not marked as
        // forest.
        if (tile.forests != null)
        {
            foreach (Point p in tile.forests)
            {
                HexModel hexModel = world.GetHex(p.x, p.y);
                if (hexModel != null && hexModel.castle == null)
                {
                    hexModel.forest = true;
                }
            }
        }
        // Dictionary.Add throws ArgumentException if this tile key is already present, after the
        // castles and forests above were already applied; Reset clears the map.
        this.hexTiles.Add(tileX + ":" + tileY, tile);
    }

    // this is received from the server
    public void AddPlayerCastles(List<CastleModel> castles)
    {
        // Unlike SetHexTile, these castles overwrite the hex even over water or buildings; only
        // coordinates outside the loaded grid are skipped.
        foreach (CastleModel castle in castles)
        {
            HexModel hex = world.GetHex(castle.x, castle.y);
            if (hex == null)
                continue;

            hex.castle = castle;
        }
    }

    // this is received from the server
    public void SetCurrentUsername(string username)
    {
        currentPlayer.name = username;
        List<HexModel> changedHexes = null;
        // Renames the owner of whatever castle sits on each of the current player's castle
        // coordinates, and records one HexReset only if at least one hex changed.
        foreach (var castle in currentPlayer.castles)
        {
            var hex = world.GetHex(castle.x, castle.y);
            if (hex != null)
            {
                if (hex.castle != null)
                {
                    if (changedHexes == null)
                    {
                        changedHexes = new List<HexModel>();
                    }
                    hex.castle.ownerName = username;
                    changedHexes.Add(hex);
                }
            }
        }
        if (changedHexes != null)
        {
            changes.HexReset(changedHexes);
        }
    }

    // Premium

    // this is received from the server - doesn't check anything
    public void AddPremiumToCurrentPlayer(int added)
    {
        // Non-positive amounts are ignored; a positive one raises both the spendable balance and
        // the lifetime total.
        if (added > 0)
        {
            currentPlayer.premium += added;
            currentPlayer.totalPremiumOwned += added;
            changes.PremiumChange();
        }
    }

    // check for availability, and if anything was changed
    public bool ConsumePremiumOfCurrentPlayer(int quantity)
    {
        // Zero, negative, or larger-than-balance quantities return false with no change; e.g. with
        // premium 10, quantity 12 gives false, while quantity 4 leaves 6 and records a
        // PremiumChange.
        if (quantity > 0)
        {
            if (quantity > currentPlayer.premium)
            {
                return false;
            }
            else
            {
                currentPlayer.premium -= quantity;
                changes.PremiumChange();
                return true;
            }
        }
        else
        {
            return false;
        }
    }

    ///////
    /// PLAYERS

    public PlayerModel GetPlayer(string userId)
    {
        return world.GetPlayer(userId);
    }

    public void AddCurrentPlayer(PlayerModel player, bool showEmpire)
    {
        // In debug builds the MainManager flags can wipe the player's flags or skip the tutorial
        // before Validate runs.
        if (Consts.DEBUG && MainManager.instance.clearFlags)
        {
            player.ResetFlags();
        }
        if (Consts.DEBUG && MainManager.instance.skipTutorial)
        {
            player.SkipTutorial();
        }
        player.Validate(true, true, true);
        List<HexModel> hexes = new List<HexModel>();
        // The world reports each hex it touches through the callback, and all of them go out in a
        // single HexReset.
        world.AddCurrentPlayer(player, showEmpire, delegate (HexModel hex) {
            hexes.Add(hex);
        });
        changes.HexReset(hexes);

        // sessionCount grows on each call, so calling this more than once per session counts extra
        // sessions.
        player.sessionCount++;
        // A cohort is drawn only when none is stored: integer Random.Range(0, 4) gives 0 to 3 with
        // equal odds, mapped to A to D, then registered with analytics.
        if (string.IsNullOrEmpty(player.cohort))
        {
            string cohort = "A";
            int diceRoll = UnityEngine.Random.Range(0, 4); // A, B, C or D
            switch (diceRoll)
            {
                case 0: cohort = "A"; break;
                case 1: cohort = "B"; break;
                case 2: cohort = "C"; break;
                case 3: cohort = "D"; break;
            }
            player.cohort = cohort;
            Analytics.Register("arbitrary-cohort", player.cohort);
            player.SetAnalyticsAlias();
        }
        // A player with a settlement gets a new chest next to it on every call.
        if (player.HasSettlement())
        {
            AddChestNearSettlement();
        }
    }

    public void AddPlayer(PlayerModel player, bool showEmpire)
    {
        // With showEmpire false the world gets no callback and no HexReset is recorded, so nothing
        // is redrawn for this player.
        if (showEmpire)
        {
            List<HexModel> hexes = new List<HexModel>();
            world.AddPlayer(player, false, true, delegate (HexModel h) {
                hexes.Add(h);
            });
            changes.HexReset(hexes);
        }
        else
        {
            world.AddPlayer(player, false, false, null);
        }
    }

    public void AddPlayerAndShow(PlayerModel player)
    {
        List<HexModel> hexes = new List<HexModel>();
        world.AddPlayerAndShow(player, delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    /// <summary>
    /// Like the other show and hide wrappers here, this gathers the hexes the world changes through
    /// the callback and records them as one HexReset, which may be empty.
    /// </summary>
    public void RemoveNonCurrentPlayers()
    {
        List<HexModel> hexes = new List<HexModel>();
        world.RemoveNonCurrentPlayers(delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    public void RemovePlayer(string playerId)
    {
        List<HexModel> hexes = new List<HexModel>();
        world.RemovePlayer(playerId, delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    public void RemovePlayer(PlayerModel player)
    {
        List<HexModel> hexes = new List<HexModel>();
        world.RemovePlayer(player, delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    public void ShowEmpire(PlayerModel player)
    {
        List<HexModel> hexes = new List<HexModel>();
        world.ShowEmpire(player, delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    public void ShowOnlyCurrentEmpire()
    {
        List<HexModel> hexes = new List<HexModel>();
        world.ShowOnlyCurrentEmpire(delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    public void ShowOnlyCurrentAndOtherEmpire(PlayerModel other)
    {
        List<HexModel> hexes = new List<HexModel>();
        world.ShowOnlyCurrentAndOtherEmpire(other, delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    public void HideAllEmpires()
    {
        List<HexModel> hexes = new List<HexModel>();
        world.HideAllEmpires(delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }
    
    // for current and non-current players
    public void HidePlayerHexes(string userId)
    {
        List<HexModel> hexes = new List<HexModel>();
        world.HideEmpire(userId, delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }
    
    // for non-current players only
    public void HideEmpire(PlayerModel player)
    {
        List<HexModel> hexes = new List<HexModel>();
        world.HideEmpire(player, delegate (HexModel h) {
            hexes.Add(h);
        });
        changes.HexReset(hexes);
    }

    public int CurrentPlayerCastleCount()
    {
        // Counts only castles in currentPlayer.castles whose ownerName equals the current name, so
        // entries carrying another owner name are left out.
        return currentPlayer.castles.Count(c => c.ownerName == currentPlayer.name);
    }

    public void SetCastleOwner(int x, int y, PlayerModel player)
    {
        HexModel hex = world.GetHex(x, y);
        // Does nothing when the hex is missing, has no castle, or already carries this player's
        // name.
        if (hex != null && hex.castle != null && hex.castle.ownerName != player.name)
        {
            string previousOwner = hex.castle.ownerName;
            hex.castle.ownerName = player.name;
            hex.castle.lastCaptureDate = MainManager.clockManager.seconds;
            this.changes.HexReset(new List<HexModel> { hex });
            // The castle owner is compared by name but the players by userId. When someone else
            // takes a current-player castle, it leaves both castle lists with
            // CastleCountChange(false); when the current player takes a foreign castle, it joins
            // both lists with CastleCountChange(true); captures between other players only record
            // the HexReset above.
            if (player.userId != currentPlayer.userId && previousOwner == currentPlayer.name)
            {
                currentPlayer.castles.Remove(hex.castle);
                currentPlayer.reactCastles.Remove(hex.castle);
                changes.CastleCountChange(hex.castle, false);
            }
            else if (currentPlayer.userId == player.userId && previousOwner != currentPlayer.name)
            {
                currentPlayer.castles.Add(hex.castle);
                currentPlayer.reactCastles.Add(hex.castle);
                changes.CastleCountChange(hex.castle, true);
            }
        }
    }

    public void AddCrates()
    {
        var hexes = new List<HexModel>();
        foreach (HexTileModel tile in this.hexTiles.Values)
        {
            // The sampler covers a grid two hexes smaller than the tile and each sample is shifted
            // by one, so crates stay one hex inside the tile border and roughly 2.3 hexes apart.
            PoissonDiscSampler sampler = new PoissonDiscSampler(Consts.Map.HEX_TILE_SIZE - 2, Consts.Map.HEX_TILE_SIZE - 2, 2.3f);
            foreach (Point sample in sampler.Samples().Select(v => new Point((int)v.x + 1, (int)v.y + 1)))
            {
                // Converts to world coordinates: with a tile size of 20, tile (2, 1) and sample
                // (3, 5) give hex (43, 25).
                int x = tile.tileX * Consts.Map.HEX_TILE_SIZE + sample.x;
                int y = tile.tileY * Consts.Map.HEX_TILE_SIZE + sample.y;
                HexModel hex = GetHex(x, y);
                // Crates go only on land hexes with no castle and no building; any crate already
                // there is replaced by a gem crate.
                if (hex != null && hex.castle == null && hex.terrainType != TerrainType.Water)
                {
                    if (hex.playerHex == null || !hex.playerHex.HasBuilding())
                    {
                        hex.crate = new CrateModel { type = CrateType.GEM };
                        hexes.Add(hex);
                    }
                }
            }
        }
        this.changes.HexReset(hexes);
    }

    public void RemoveCrates()
    {
        List<HexModel> hexes = new List<HexModel>();
        // Clears crates from every hex in the world, not only from server tiles, and reports just
        // the hexes that had one.
        foreach (HexModel hex in world.hexModels.Values)
        {
            if (hex.crate != null)
            {
                hex.crate = null;
                hexes.Add(hex);
            }
        }
        this.changes.HexReset(hexes);
    }

    public float SuccessChanceWithoutSpeed(PlayerModel targetPlayer, int x, int y)
    {
        HexModel hex = world.GetHex(x, y);
        if (hex != null)
        {
            // Hexes outside the loaded grid give a chance of 0.
            return RunLogic.SuccessChanceWithoutSpeed(hex);
        }
        else
        {
            return 0f;
        }
    }

    public BattleResult Battle(int runSeed, PlayerModel targetPlayer, int x, int y, float averageSpeed)
    {
        return RunLogic.Battle(runSeed, world, x, y, averageSpeed);
    }
    
    public RunSummaryModel ProcessHexRun(int runSeed, PlayerModel player, PlayerModel targetPlayer, List<RunHexModel> hexPath, List<RunPointModel> path, List<int> splits, float maxSpeed, int duration, bool isCheating, bool isAdmittedCheating)
    {
        // The path's hex points go through HexGridMath.XYPathToXY, and the second item of the
        // result is passed on as the surrounded hexes.
        Tuple<List<Point>, List<Point>> surroundedAndOutline = HexGridMath.XYPathToXY(hexPath.ConvertAll(r => r.point));
        List<Point> hexes = surroundedAndOutline.Item2;

        return ProcessHexRun(runSeed, player, targetPlayer, hexPath, hexes, path, splits, maxSpeed, duration, isCheating, isAdmittedCheating);
    }

    // this can be triggered by a run report from the server or the local player
    // runSeed allows us to do the distance checks
    private RunSummaryModel ProcessHexRun(int runSeed, PlayerModel player, PlayerModel targetPlayer, List<RunHexModel> hexPath, List<Point> surrounded, List<RunPointModel> actualRun, List<int> splits, float maxSpeed, int duration, bool isCheating, bool isAdmittedCheating)
    {
        // figuring out various run segments (if raw data is available)
        long dateStart;
        // Without raw points the start time is the current clock; otherwise it is the first
        // point's timestamp.
        if (actualRun == null || actualRun.Count == 0)
        {
            dateStart = clockManager.seconds;
        }
        else
        {
            dateStart = (long)actualRun[0].timestamp;
        }

        // A caller-supplied non-zero duration wins. Without raw points it is estimated at 5
        // minutes per hex, e.g. 12 hexes give 3600 s, while an empty or single-point run keeps
        // duration 0.
        if (duration == 0)
        {
            if (actualRun == null)
            {
                duration = hexPath.Count * 5 * 60; // assuming 5 mins pace if it's server mode
            }
            else
            {
                if (actualRun.Count > 1)
                {
                    duration = (int)(actualRun[actualRun.Count - 1].timestamp - actualRun[0].timestamp);
                }
            }
        }

        // when raw point is available
        float distanceRun;
        // Distance is 500 m per hex without raw points, otherwise the sum of compensated lat/lon
        // distances between consecutive points; fewer than two points give 0.
        if (actualRun == null)
        {
            distanceRun = hexPath.Count * 500; // average 500m a hex to do estimation
        }
        else
        {
            if (actualRun.Count > 1)
            {
                distanceRun = 0;
                for (int i = 0; i < actualRun.Count - 1; i++)
                {
                    distanceRun += LatLonMath.CompensatedLatLonDistance((float)actualRun[i].lat, (float)actualRun[i].lon, (float)actualRun[i + 1].lat, (float)actualRun[i + 1].lon);
                }
            }
            else
            {
                distanceRun = 0f;
            }
        }

        float averageSpeed;
        // Average speed is distance over duration, e.g. 6000 m over 3600 s is about 1.67. A zero
        // duration falls back to 1 so there is no division by zero, and a zero maxSpeed takes the
        // average.
        if (duration == 0)
        {
            averageSpeed = 1;
        }
        else
        {
            averageSpeed = distanceRun / duration;
        }
        if (maxSpeed == 0)
        {
            maxSpeed = averageSpeed;
        }

        // Calories use fixed body values (30, 1.8 m, 80 kg) rather than data from the player.
        float calloriesBurned = CalorieUtility.CaloriesBurned(30, 1.8f /*meters*/, 80f /*kg*/, true, duration, distanceRun);

        if (splits == null)
        {
            splits = new List<int>();
        }
        // empirialSplits comes from the current player's imperial setting even when the runner is
        // another player.
        RunSummaryModel run = new RunSummaryModel
        {
            playerId = player.userId,
            targetPlayerId = targetPlayer == null ? null : targetPlayer.userId,
            runSeed = runSeed,
            hexSurrounded = surrounded,
            runHexPath = hexPath,
            actualRun = actualRun,
            empirialSplits = currentPlayer.useImperial,
            splits = splits,
            startDate = dateStart,
            calloriesBurned = calloriesBurned,
            distanceRun = distanceRun,
            duration = duration,
            averageSpeed = averageSpeed,
            maxSpeed = maxSpeed,
            isCheating = isCheating,
            isAdmittedCheating = isAdmittedCheating,
        };

        Economy eco = stateManager.worldState.economy;
        // Castles can only be claimed when the economy allows captures and the run is not flagged
        // as cheating; crates are counted either way.
        bool capturable = eco.CanCaptureCastle() && !isCheating;

        // Iterate locally each step with jitter, even though result is deterministic for consistency
        foreach (var step in run.runHexPath)
        {
            // This pass only fills castlesClaimed and crateCount on the summary and changes no
            // hex, so ApplyRunEffects must be called to commit the outcome.
            _ApplyBattleEffectOnRunSummary(run, player, targetPlayer, step.point, step, capturable /* only build up score animation if castles are capturable atm */);
        }
        // Surrounded points are processed to append CP score
        foreach (var point in surrounded)
        {
            // Surrounded hexes have no path step, so their RunHexModel, including the speed used
            // for the battle, comes from the summary.
            _ApplyBattleEffectOnRunSummary(run, player, targetPlayer, point, run.GetSurroundedRunHexModel(point.x, point.y), capturable /* only build up score animation if castles are capturable atm */);
        }
        return run;
    }

    public void ApplyRunEffects(PlayerModel player, PlayerModel targetPlayer, RunSummaryModel run, bool isLocalRun,
        bool castlesCapturable /* can castles with different owners like this player? */)
    {
        // Iterate locally each step with jitter, even though result is deterministic for consistency
        foreach (var step in run.runHexPath)
        {
            // Each successful battle on the path and over the surrounded hexes changes the world:
            // control points, castle owners and chests.
            _ApplyBattleEffect(run.runSeed, player, targetPlayer, step.point, step, castlesCapturable);
        }

        // Surrounded points are processed to append CP score
        foreach (var point in run.hexSurrounded)
        {
            _ApplyBattleEffect(run.runSeed, player, targetPlayer, point, run.GetSurroundedRunHexModel(point.x, point.y), castlesCapturable);
        }

        // Only a local run is stored on the player and reported with RunOccured; a run from the
        // server only changes hexes.
        if (isLocalRun)
        {
            player.AddRun(run);
            changes.RunOccured(player, run);
        }
    }

    // called when moving on an HexModel from the path or surrounded by path
    void _ApplyBattleEffect(int runSeed, PlayerModel player, PlayerModel targetPlayer, Point hexPoint, RunHexModel runHexModel, bool castlesCapturable)
    {
        // Uses the speed recorded for this hex, not the run average.
        BattleResult result = this.Battle(runSeed, targetPlayer, hexPoint.x, hexPoint.y, runHexModel.speed);
        if (result != null && result.successful)
        {
            HexModel hexModel = GetHex(hexPoint.x, hexPoint.y);
            // CP is added before the castle changes hands; the castle passes to the runner only
            // when captures are allowed, and any chest on the hex is marked open.
            this.AddCP(hexPoint.x, hexPoint.y, result.CPGain, player.userId);
            if (hexModel != null && hexModel.castle != null && castlesCapturable)
            {
                this.SetCastleOwner(hexPoint.x, hexPoint.y, player);
            }
            if (hexModel != null && hexModel.chest != null)
            {
                hexModel.chest.isOpen = true;
            }
        }
    }

    // called when moving on an HexModel from the path or surrounded by path
    void _ApplyBattleEffectOnRunSummary(RunSummaryModel run, PlayerModel player, PlayerModel targetPlayer, Point hexPoint, RunHexModel runHexModel, bool castlesCapturable)
    {
        BattleResult result = this.Battle(run.runSeed, targetPlayer, hexPoint.x, hexPoint.y, runHexModel.speed);
        HexModel hexModel = GetHex(hexPoint.x, hexPoint.y);
        if (result != null && result.successful)
        {
            // Castles already carrying the current player's name are not claimed, and the claim
            // list is created on the first claim only, so it stays null for runs that claim
            // nothing.
            if (hexModel != null && hexModel.castle != null&& hexModel.castle.ownerName != currentPlayer.name && castlesCapturable)
            {
                if (run.castlesClaimed == null)
                {
                    run.castlesClaimed = new List<Point>();
                }
                run.castlesClaimed.Add(hexPoint);
            }

            if (hexModel != null && hexModel.crate != null)
            {
                run.crateCount++;
            }
        }
    }


    ///////
    ///RUN COOLDOWN


    int GetRunCooldown()
    {
        if (currentPlayer == null)
        {
            return 0;
        }
        // Remaining seconds are runCooldown hours in seconds minus the time since lastRunTime: 4 h
        // (14400 s) with 10000 s elapsed leaves 4400 s, and the speed-debug build divides that by
        // 20 to 220 s. The value goes negative once the cooldown has passed.
        int remainingCooldown = (int)(GameDesign.design.runCooldown * 3600f - (seconds - currentPlayer.lastRunTime));
        if (Consts.DEBUG && Consts.SPEED_DEBUG)
        {
            remainingCooldown /= 20;
        }
        return remainingCooldown;
    }

    public TimeSpan TimeUntilRunIsPossible()
    {
        // A negative remaining value gives a negative TimeSpan.
        return TimeSpan.FromSeconds(GetRunCooldown());
    }

    public bool CanCurrentPlayerRun()
    {
        // -1 is the value CancelRunCooldown writes, so this is true only after a cancel, not
        // merely when the time has passed; Update performs that cancel once the remaining time
        // runs out.
        return currentPlayer.lastRunTime == -1;
    }

    public void CancelRunCooldown()
    {
        currentPlayer.lastRunTime = -1;
        this.changes.CanRunAgain();
    }

    public int CancelRunCooldownWithPremiumCost()
    {
        // Premium is charged per started hour: 4400 s rounds up to 2 hours, so at 5 premium per
        // hour the cost is 10. Max keeps the price at 1 or more when the cooldown is zero or
        // negative.
        return Mathf.Max(1, GameDesign.design.premiumPerRunCooldownHour * Mathf.CeilToInt(GetRunCooldown() / 3600f));
    }

    public bool CanCancelRunCooldownWithPremium()
    {
        return currentPlayer.premium >= CancelRunCooldownWithPremiumCost();
    }

    public void CancelRunCooldownWithPremium()
    {
        // The balance is checked before anything is spent, so a balance that is too small leaves
        // both premium and cooldown untouched.
        if (CanCancelRunCooldownWithPremium())
        {
            ConsumePremiumOfCurrentPlayer(CancelRunCooldownWithPremiumCost());
            CancelRunCooldown();
        }
    }

    ///////
    ///HEARTS


    public bool CanBuyHeartWithPremium()
    {
        return currentPlayer.premium >= GameDesign.design.premiumPerHeart;
    }

    public bool BuyHeartWithPremium()
    {
        // Spending premiumPerHeart adds maxHeart hearts in one go; on failure nothing changes and
        // no HeartChange is recorded.
        if (ConsumePremiumOfCurrentPlayer(GameDesign.design.premiumPerHeart))
        {
            currentPlayer.AddHeart(GameDesign.design.maxHeart);
            changes.HeartChange();
            return true;
        }

        return false;
    }

    public void ConsumeHeart()
    {
        currentPlayer.ConsumeHeart();
        changes.HeartChange();
    }

    public void ConsumeAllHeart()
    {
        currentPlayer.ConsumeAllHeart();
        changes.HeartChange();
    }


    public void AddHeart()
    {
        currentPlayer.AddHeart(1);
        changes.HeartChange();
    }



    ///////
    ///HEXES
    ///

    public HexModel GetHex(int x, int y)
    {
        return world.GetHex(x, y);
    }

    public IEnumerable<HexModel> GetAllHexes()
    {
        return world.hexModels.Values;
    }

    public void NotifyHexWaterCoverage(HexModel hexModel, float waterCoverage)
    {
        world.NotifyHexWaterCoverage(hexModel, waterCoverage);
    }


    //////
    ///Control Points

    public void AddCP(int x, int y, int addedPoints, string playerId)
    {
        // An empty player id or zero points leave the world untouched, as does a hex outside the
        // grid.
        if (string.IsNullOrEmpty(playerId) || addedPoints == 0)
        {
            return;
        }
        HexModel model = world.GetHex(x, y);
        if (model == null)
        {
            return;
        }
        // Settlement hexes keep a CP of at least 1 and cannot change owner through CP.
        if (model.playerHex != null && model.playerHex.IsSettlement())
        {
            // Settlement are protected to never be transfered across ownership
            if (addedPoints < 0)
            {
                // keep settlement point above 0
                addedPoints = Mathf.Max(addedPoints, -model.playerHex.CP + 1);
                // Losses are clamped so one point remains: CP 5 with -10 becomes -4, leaving 1. At
                // CP 1 the clamp gives 0 and the call returns.
                if (addedPoints >= 0)
                {
                    return;
                }
            }
            else
            {
                // Another player's gain is capped at CP - 1: CP 5 with +10 becomes +4. At CP 1 the
                // cap is 0 and the call returns, while the owner's own gains are not capped.
                if (model.playerHex.ownerId != playerId)
                {
                    addedPoints = Mathf.Min(addedPoints, model.playerHex.CP - 1);
                    if (addedPoints <= 0)
                    {
                        return;
                    }
                }
            }
        }

        // previousCP and the world's owner-changed flag go into ControlPointChange so listeners
        // can compare the states before and after.
        int previousCP = model.playerHex != null ? model.playerHex.CP : 0;
        bool ownerChanged = this.world.AddCP(playerId, x, y, addedPoints);

        changes.ControlPointChange(world.GetHex(x, y), previousCP, ownerChanged);
    }


    public void AddChestNearSettlement()
    {
        if (!currentPlayer.HasSettlement())
        {
            return;
        }
        int settlementX = currentPlayer.settlementX;
        int settlementY = currentPlayer.settlementY;

        int bestX = 0, bestY = 0;
        float bestDistance = 1000000;
        // Picks the nearest free land hex with no castle and no player hex by |dx| + |dy| plus a
        // random 0 to 0.5, which breaks ties between equally distant hexes at random.
        foreach (HexModel hex in this.GetAllHexes())
        {
            if (hex.terrainType != TerrainType.Water && hex.castle == null && hex.playerHex == null)
            {
                float dx = Mathf.Abs(hex.x - settlementX);
                float dy = Mathf.Abs(hex.y - settlementY);
                float distance = dx + dy + UnityEngine.Random.Range(0f, 0.5f);
                if (distance < bestDistance)
                {
                    bestX = hex.x;
                    bestY = hex.y;
                    bestDistance = distance;
                }
            }
        }

        // The 1000000 start value survives only when no hex qualified, and then no chest is
        // placed.
        if (bestDistance < 1000000)
        {
            var hexModel = this.GetHex(bestX, bestY);
            if (hexModel != null)
            {
                // isExplained is true when the player has already passed the POST_RUN_DIRECTION
                // tutorial step.
                hexModel.chest = new ChestModel { isOpen = false, isExplained = this.currentPlayer.flags.tutorialFlags.Contains(TutorialStepID.POST_RUN_DIRECTION) };
            }
            
            this.changes.HexReset(new List<HexModel> { hexModel });
        }
    }

    public void PlaceSettlementForCurrent(int x, int y, bool initialPlacing)
    {
        HexModel hex = GetHex(x, y);
        if (hex != null)
        {
            // Initial placement skips the ownership requirement, while a move needs the target hex
            // to be owned already.
            NoPlacingReason reason = CanPlaceBuildingForCurrent(hex, Districts.Stronghold, StrongholdBuildings.CASTLE, !initialPlacing);
            if (reason == NoPlacingReason.NONE)
            {
                // remove existing settlement if present
                if (currentPlayer.HasSettlement())
                {
                    // The old settlement is removed before the new one is added; on initial
                    // placement its CP is also reduced by its full amount.
                    HexModel existingSettlementHex = GetHex(currentPlayer.settlementX, currentPlayer.settlementY);
                    if (existingSettlementHex != null)
                    {
                        world.RemoveBuilding(existingSettlementHex);
                        if (initialPlacing)
                        {
                            world.AddCP(currentPlayer.userId, existingSettlementHex.x, existingSettlementHex.y, -existingSettlementHex.playerHex.CP);
                        }
                        changes.RemoveBuilding(existingSettlementHex);
                    }
                }

                if (initialPlacing)
                {
                    world.AddCP(currentPlayer, x, y, 1); // init with default CP (player now own the hex)
                }

                world.AddSettlement(hex);
                changes.PlaceBuilding(hex);
            }
        }
    }

    public void PlaceBuildingForCurrent(int x, int y, int district, int building)
    {
        HexModel hex = GetHex(x, y);
        // Rebuilding a ruin of the same district and building on an owned hex only clears isRuin,
        // keeping the building where it is.
        if (hex != null && hex.playerHex != null 
            && hex.playerHex.ownerId == currentPlayer.userId 
            && hex.playerHex.isRuin 
            && hex.playerHex.district == district && hex.playerHex.building == building)
        {
            hex.playerHex.isRuin = false;
            changes.PlaceBuilding(hex);
        }
        else if (hex != null && CanPlaceBuildingForCurrent(hex, district, building, true) == NoPlacingReason.NONE)
        {
            // remove existing building if present
            PlayerHexModel existing = currentPlayer.empireHexes.Find(h => h.district == district && h.building == building);
            if (existing != null)
            {
                HexModel existingHex = GetHex(existing.x, existing.y);
                if (existingHex != null)
                {
                    world.RemoveBuilding(existingHex);
                    changes.RemoveBuilding(existingHex);
                }
            }

            world.AddBuilding(hex, district, building);
            changes.PlaceBuilding(hex);
        }
    }

    public void RemoveBuilding(HexModel hex)
    {
        world.RemoveBuilding(hex);
        changes.RemoveBuilding(hex);
    }

    public void RemoveBuilding(int district, int building)
    {
        // Removes the first empire hex matching the pair, provided its hex is loaded.
        PlayerHexModel room = currentPlayer.empireHexes.Find(h => h.district == district && h.building == building);
        if (room != null)
        {
            HexModel roomHexModel = world.GetHex(room.x, room.y);
            if (roomHexModel != null)
            {
                this.RemoveBuilding(roomHexModel);
            }
        }
    }

    public void TurnNonMainDistrictBuildingToRuins(BigInteger science)
    {
        List<HexModel> changedHexes = new List<HexModel>();

        // Selects intact buildings outside district 0, excluding building 3, as given by the
        // filter.
        IEnumerable<PlayerHexModel> existingBuilding = currentPlayer.empireHexes.Where(p => p.HasBuilding() && !p.isRuin && p.district != 0 && p.building != 3);
        // The query is lazy: Count() and the foreach each walk empireHexes. Setting isRuin inside
        // the loop only touches items already yielded, so the loop still visits the counted set.
        int totalbuildingCount = existingBuilding.Count();
        if (totalbuildingCount > 0)
        {
            // Science is split evenly, with the remainder going to the first ruin: 10 over 3
            // buildings gives 4, 3, 3.
            BigInteger avgScience = science / totalbuildingCount;
            BigInteger remainder = science % totalbuildingCount;
            foreach (PlayerHexModel building in existingBuilding)
            {
                building.isRuin = true;
                building.storedScience = avgScience;
                if (remainder != null)
                {
                    building.storedScience += remainder;
                    remainder = null; // only give to first ruin
                }

                HexModel hexModel = this.GetHex(building.x, building.y);
                // Only hexes still holding this same PlayerHexModel are reported.
                if (hexModel != null && hexModel.playerHex == building)
                {
                    changedHexes.Add(hexModel);
                }
            }
        }

        // The settlement hex is reported as well, even when no building on it changed.
        if (currentPlayer.HasSettlement())
        {
            HexModel settlementModel = this.GetHex(currentPlayer.settlementX, currentPlayer.settlementY);
            if (settlementModel != null)
            {
                changedHexes.Add(settlementModel);
            }
        }

        this.changes.HexReset(changedHexes);
    }

    public NoPlacingReason CanPlaceBuildingForCurrent(HexModel hex, int district, int building, bool requireOwnership)
    {
        // Check settlement accessibility
        if (district == Districts.Stronghold && building == StrongholdBuildings.CASTLE)
        {
            // A settlement needs at least two loaded neighbours that would accept a district 1,
            // building 0 placement without ownership. If the hex already holds a settlement, every
            // loaded neighbour counts.
            int freeNeighbourCount = 0;
            foreach (Point neighbour in HexGridMath.GetNeighbours(hex.x, hex.y))
            {
                HexModel neighbourHex = this.GetHex(neighbour.x, neighbour.y);
                if (neighbourHex != null)
                {
                    if (CanPlaceBuildingForCurrent(neighbourHex, 1, 0, false) == NoPlacingReason.NONE
                        || (hex.playerHex != null && hex.playerHex.IsSettlement())) // or hex already contains a settement
                    {
                        freeNeighbourCount++;
                    }
                }
            }
            if (freeNeighbourCount < 2)
            {
                return NoPlacingReason.SETTLEMENT_NEEDS_SPACE;
            }
        }

        // Check obstructions and accessibility
        if (hex.chest != null)
        {
            // A chest blocks placement and is reported as CASTLE.
            return NoPlacingReason.CASTLE;
        }

        if (hex.terrainType == TerrainType.Water)
        {
            return NoPlacingReason.WATER;
        }

        if (hex.terrainType == TerrainType.Ruins)
        {
            return NoPlacingReason.RUINS;
        }

        if (hex.forest)
        {
            return NoPlacingReason.FOREST;
        }

        if (hex.castle != null)
        {
            return NoPlacingReason.CASTLE;
        }

        if (requireOwnership)
        {
            if (hex.playerHex == null || hex.playerHex.ownerId != currentPlayer.userId)
            {
                return NoPlacingReason.NO_OWNERSHIP;
            }
        }

        // The checks run in a fixed order, so for example water is reported before missing
        // ownership. A ruin of the same kind passes, the same intact building reports
        // CURRENT_LOCATION, and any other building reports OCCUPIED.
        if (hex.playerHex != null && hex.playerHex.district == district && hex.playerHex.building == building && hex.playerHex.isRuin)
        {
            return NoPlacingReason.NONE;
        }

        if (hex.playerHex != null && hex.playerHex.district == district && hex.playerHex.building == building)
        {
            return NoPlacingReason.CURRENT_LOCATION;
        }

        if (hex.playerHex != null && hex.playerHex.HasBuilding())
        {
            return NoPlacingReason.OCCUPIED;
        }

        return NoPlacingReason.NONE;
    }

    /// <summary>
    /// Handler types that take one StateChange or the list that GetChanges returns.
    /// </summary>
    public delegate void ChangeEvent(StateChange change);

    public delegate void ChangesEvent(List<StateChange> changes);
}
