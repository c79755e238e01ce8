/*
 * Drives the map during a live run and during the replay of a finished run. OnStart subscribes to
 * run events: each newly walked hex gets one simulated battle stored in battles, and GPS points
 * add dots. Results for hexes with no loaded view wait in missingBattles until HexFromModel adds
 * the view or Update retries. RunEndAnimation replays a run as a coroutine on a sped-up clock,
 * re-running battles along the hex path and drawing dots and split markers, and checks pause and
 * skip flags at each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RunMapController : HexMapController
{
    /// <summary>
    /// Minimum gap between dots, in the units CompensatedLatLonDistance returns.
    /// </summary>
    const float DISTANCE_BETWEEN_RUN_DOTS = 45;

    /// <summary>
    /// Hexes already handled in the live run, so repeated events on one hex simulate only once.
    /// </summary>
    Dictionary<int, HexModel> hexesWalkedThrough = new Dictionary<int, HexModel>();
    /// <summary>
    /// Battle result per hex key. A key here blocks a second battle for that hex, and
    /// ClearRunVisuals resets only views listed here.
    /// </summary>
    Dictionary<int, BattleResult> battles = new Dictionary<int, BattleResult>();
    /// <summary>
    /// Hex keys whose result still waits for a view to exist.
    /// </summary>
    List<int> missingBattles = new List<int>();
    public bool isReplay { get; private set; }
    public bool cancelled { get; private set; }
    /// <summary>
    /// When false, ShowBattleResult skips the coin indicator. OnStart sets it true and each replay
    /// sets it from its argument.
    /// </summary>
    bool withEmpire;
    bool paused;
    /// <summary>
    /// Read once in OnStart and reused for every shown result.
    /// </summary>
    bool cacheCanCaptureCastle;
    /// <summary>
    /// Position of the last live run dot; both are 0 until the first dot is placed.
    /// </summary>
    float lastLat;
    float lastLon;
    RunHeaderInReplayController replayHeaderController;

    public override void OnStart()
    {
        base.OnStart();

        withEmpire = true;

        hexMapView.FlattenHexes();
        ActivatePlayerFollowing();
        cacheCanCaptureCastle = stateManager.worldState.economy.CanCaptureCastle();

        // These subscriptions must be matched by the removals in OnEnd, or the handlers keep
        // firing after the controller ends.
        stateManager.runState.onWalkOnHex += WalkOnHex;
        stateManager.runState.onNewRunPoint += NewRunPoint;
        stateManager.runState.onNewPollPoint += NewPollPoint;
    }

    public override void OnEnd()
    {
        base.OnEnd();
        hexMapView.ResetHexHeight();
        hexMapView.ClearShowAtAllZoom();
        StartAvatarTrack();

        stateManager.runState.onWalkOnHex -= WalkOnHex;
        stateManager.runState.onNewRunPoint -= NewRunPoint;
        stateManager.runState.onNewPollPoint -= NewPollPoint;
    }

    public override void Update()
    {
        //Process a missing battle per update.
        if (missingBattles.Count > 0)
        {
            int key = missingBattles[0];
            HexView hexView = hexMapView.HexViewAtIndex(key);
            if (hexView != null)
            {
                // Results applied here use the economy's current profitPerHex, not the coin value
                // a replay passes to SimulateBattle.
                ShowBattleResult(hexView, stateManager.worldState.economy.profitPerHex.Value);
                missingBattles.RemoveAt(0);
            }
            else
            {
                //Not loaded yet: let the next missing battle go first
                missingBattles.RemoveAt(0);
                missingBattles.Add(key);
            }
        }
    }

    public override HexView HexFromModel(HexModel hexModel)
    {
        HexView hexView = hexMapView.HexViewAtIndex(hexModel.x, hexModel.y);
        if (hexView == null)
        {
            // If a stored battle exists for a newly added view, it is shown now and its key
            // dropped from the queue so Update won't show it again.
            hexView = hexMapView.AddHex(hexModel);
            if (hexView != null && battles.ContainsKey(hexModel.key))
            {
                ShowBattleResult(hexView, stateManager.worldState.economy.profitPerHex.Value);
                missingBattles.Remove(hexModel.key);
            }
        }

        return hexView;
    }

    /// <summary>
    /// Hex taps, indicator taps and holds are ignored while this controller is active.
    /// </summary>
    public override void HandleHexTap(HexModel hexModel, HexView view)
    {
    }

    public override void HandleMapIndicatorTap(HexModel hexModel, HexView view)
    {
    }

    public override void HandleHold(int x, int y)
    {
    }

    public override void HandleHoldEnd()
    {
    }

    void WalkOnHex(HexModel hexModel, RunHexModel runHexModel)
    {
        if (hexModel == null)
        {
            // No hex model means no battle is simulated or stored, but the key is queued, so
            // Update still marks the view at that index once it loads.
            missingBattles.Add(HexModel.Key(runHexModel.x, runHexModel.y));
            Debug.LogWarning("Missing battle!");
        }
        else if(!hexesWalkedThrough.ContainsKey(hexModel.key))
        {
            hexesWalkedThrough[hexModel.key] = hexModel;
            SimulateBattle(stateManager.runState.runSeed, null, hexModel,
                runHexModel.speed, stateManager.worldState.economy.profitPerHex.Value);
        }
    }

    void NewRunPoint(float lat, float lon)
    {
        // A dot is added only beyond 45 units from the last dot. In debug builds closer points are
        // drawn blue without moving the reference point.
        if (LatLonMath.CompensatedLatLonDistance(lat, lon, lastLat, lastLon) > DISTANCE_BETWEEN_RUN_DOTS)
        {
            lastLat = lat;
            lastLon = lon;

            hexMapView.AddRunDot(lat, lon);
        }
        else if(Consts.DEBUG)
        {
            hexMapView.AddRunDot(lat, lon, Color.blue);
        }
    }

    void NewPollPoint(float lat, float lon, bool background)
    {
        // Poll points are drawn offset by 0.0002 in both lat and lon, red for background polls and
        // green otherwise.
        hexMapView.AddRunDot(
            lat - 0.0002f, 
            lon - 0.0002f, 
            background ? Color.red : Color.green);
    }

    public void PrepareRunVisuals()
    {
        stateManager.uiState.DeselectHex();
    }

    public void ClearRunVisuals()
    {
        // Clearing all three caches and the dots lets a new replay re-run every battle from
        // scratch.
        foreach(int key in battles.Keys)
        {
            HexView hexView = hexMapView.HexViewAtIndex(key);
            if(hexView != null)
            {
                hexView.Reset();
            }
        }
        hexesWalkedThrough.Clear();
        battles.Clear();
        missingBattles.Clear();

        hexMapView.ClearRunDots();
    }

    public void RunEndAnimation(RunSummaryModel run, bool withEmpire, Action done, bool startPaused, int offset = 0)
    {
        StartCoroutine(_RunEndAnimation(run, withEmpire, done, startPaused, offset));
    }

    public void SkipRunEndAnimation()
    {
        // When skipped, every wait in the coroutine is bypassed and each step advances a fixed
        // 32×SPEED ms, so the rest of the replay finishes within one frame.
        cancelled = true;
    }

    public void PauseRunEndAnimation()
    {
        paused = true;
    }

    public void ResumeRunEndAnimation()
    {
        paused = false;
    }

    public void RestartRunEndAnimation(RunSummaryModel run, bool withEmpire, Action done, int offset)
    {
        // Ignored while a replay runs, because isReplay stays true until the coroutine finishes.
        if(!isReplay)
            RunEndAnimation(run, withEmpire, done, false, offset);
    }

    IEnumerator _RunEndAnimation(RunSummaryModel run, bool withEmpire, Action done, bool startPaused, int centerOffset)
    {
        // Splits are recomputed when the run's stored unit setting differs from the player's
        // current one.
        if (run.empirialSplits != currentPlayer.useImperial)
        {
            run.empirialSplits = currentPlayer.useImperial;
            run.splits = SplitCalculator.Calculate(run.actualRun, currentPlayer.useImperial);
        }

        var runCenter = run.center;
        var runRadius = run.radius;

        this.withEmpire = withEmpire;
        isReplay = true;
        paused = startPaused;
        // Resetting cancelled keeps an earlier skip from affecting this replay.
        cancelled = false;

        ClearRunVisuals();

        // Working copies, consumed from the front as the replay clock passes their timestamps.
        var hexPath = run.runHexPath.OrderBy((RunHexModel r) => { return r.time; }).ToList();
        var path = new List<RunPointModel>(run.actualRun);

        // Run milliseconds per real millisecond, at least 100, e.g. duration 1200 gives 200, so a
        // 32 ms frame covers 6400 ms of run.
        float SPEED = Mathf.Max(100, run.duration / 6);

        // Replay clock in milliseconds; hex times and point timestamps are multiplied by 1000 to
        // compare with it.
        long millisecondsTime = 1000 * run.startDate;
        int currentSplitDuration = 0;
        int currentSplit = 0;
        long currentDuration = 0;
        int currentHexCount = 0;
        float currentDistance = 0;
        int currentCastleCount = 0;
        int currentGemCount = 0;

        // Starting low far in the past makes the first pass exceed the 32 ms threshold and advance
        // at once.
        long low = clockManager.totalMilliseconds - (long)(SPEED * 32);

        // Requires actualRun to hold at least one point.
        float lastDotLat = (float)path[0].lat;
        float lastDotLon = (float)path[0].lon;

        float lastLat = (float)path[0].lat;
        float lastLon = (float)path[0].lon;

        DeactivatePlayerFollowing();
        hexMapView.CenterOnLatLonAndZoom(lastDotLat, lastDotLon, GetReplayZoomLevel(runRadius), true);
        var lastDot = hexMapView.AddRunDot(lastDotLat, lastDotLon);
        int runDotCount = 0;
        var startFlagGO = GameObject.Instantiate(store.postRunStartFlag);
        startFlagGO.transform.SetParent(lastDot.transform);
        startFlagGO.transform.localScale = Vector3.one;
        startFlagGO.transform.localPosition = Vector3.zero;

        var coinPerHex = run.coinPerHex;

        // Dragging stays off until the path is fully drawn.
        hexMapView.DisableDragging();

        if (!paused)
        {
            //wait a frame for the first splitIndicators to appear
            yield return null;
        }
        StopAvatarTrack();
        while (hexPath.Count > 0 || path.Count > 0)
        {
            while (paused && !cancelled)
            {
                yield return null;
            }

            if (replayHeaderController == null && !cancelled)
            {
                replayHeaderController = new RunHeaderInReplayController(uiManager.uiGO);
                replayHeaderController.Show();
            }

            if (!cancelled)
            {
                hexMapView.CenterOnLatLon(lastLat, lastLon);

                PositionAvatar(lastLat, lastLon);
            }

            // Real time since the last step, capped at 100 ms so a long frame or pause can't jump
            // the replay far ahead.
            int millisecondsSpanned = (int)Mathf.Min((clockManager.totalMilliseconds - low), 100);

            if (cancelled || millisecondsSpanned > 32) //1000/32 = 31.25 fps
            {
                low = clockManager.totalMilliseconds;
                // End of this step on the run clock, e.g. SPEED 200 and 50 ms elapsed advance it
                // by 10000 ms.
                long high = millisecondsTime + (cancelled ? (long)(SPEED * 32) : (long)(SPEED * millisecondsSpanned));

                //add milliseconds from both hexes and points, update totalDuration as it goes
                while (hexPath.Count > 0 && hexPath[0].time * 1000 < high)
                {
                    RunHexModel hexModel = hexPath[0];
                    SimulateBattle(run.runSeed, null, hexModel.x, hexModel.y, hexModel.speed, coinPerHex);
                    hexPath.RemoveAt(0);

                    // Castles and gems are counted only for hexes the world state knows.
                    var hexInReplay = stateManager.worldState.GetHex(hexModel.x, hexModel.y);
                    if(hexInReplay != null && hexInReplay.castle != null)
                    {
                        currentCastleCount++;
                    }
                    if (hexInReplay != null && hexInReplay.crate != null)
                    {
                        currentGemCount++;
                    }

                    currentHexCount++;
                }

                while (path.Count > 0 && path[0].timestamp * 1000 < high)
                {
                    lastLat = (float)path[0].lat;
                    lastLon = (float)path[0].lon;

                    // The final point always gets a dot so the end flag sits on it. Distance sums
                    // only dot-to-dot segments.
                    if (LatLonMath.CompensatedLatLonDistance(lastLat, lastLon, lastDotLat, lastDotLon) > DISTANCE_BETWEEN_RUN_DOTS || path.Count == 1)
                    {
                        currentDistance += LatLonMath.CompensatedLatLonDistance(lastLat, lastLon, lastDotLat, lastDotLon);
                        lastDot = hexMapView.AddRunDot(lastLat, lastLon);

                        // At most one split marker per dot, placed once the timestamp passes
                        // startDate plus the split durations so far, e.g. splits 300 and 310 mark
                        // at +300 and +610.
                        if (currentSplit < run.splits.Count &&
                            run.startDate + currentSplitDuration + run.splits[currentSplit] < path[0].timestamp)
                        {
                            // The split's 1-based number is passed as the distance label.
                            SplitIndicatorView.Create(lastDot.gameObject, currentSplit + 1, run.splits[currentSplit], currentPlayer.useImperial);
                            currentSplitDuration += run.splits[currentSplit];
                            currentSplit++;
                        }

                        lastDotLat = lastLat;
                        lastDotLon = lastLon;

                        runDotCount++;
                    }
                    path.RemoveAt(0);
                }

                // Accumulated in milliseconds and shown in seconds by the header.
                currentDuration += high - millisecondsTime;

                millisecondsTime = high;
            }

            if(replayHeaderController != null)
            {
                // Coins shown are coinPerHex times hexes replayed so far.
                replayHeaderController.Update(currentDistance, currentDuration / 1000, currentHexCount, 
                    run.coinPerHex * currentHexCount, currentCastleCount, currentGemCount);
            }

            // When cancelled there is no yield, so the loop drains all remaining points in the
            // same frame.
            if (!cancelled)
            {
                yield return null;
            }
        }

        var endFlagGO = GameObject.Instantiate(store.postRunEndFlag);
        endFlagGO.transform.SetParent(lastDot.transform);
        endFlagGO.transform.localScale = Vector3.one;
        endFlagGO.transform.localPosition = Vector3.zero;

        hexMapView.EnableDragging();

        // Hexes enclosed by the run but not on its path get their battles afterwards, 0.05 s apart
        // unless skipped. Hexes already fought are skipped.
        foreach(var point in run.hexSurrounded)
        {
            while (paused && !cancelled)
            {
                yield return null;
            }

            if (!battles.ContainsKey(HexModel.Key(point)))
            {
                var runHexModel = run.GetSurroundedRunHexModel(point.x, point.y);
                SimulateBattle(run.runSeed, null, point.x, point.y, runHexModel.speed, coinPerHex);
                if (!cancelled)
                {
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }

        if (!cancelled)
        {
            yield return new WaitForSeconds(1);
        }

        // A pause here holds done back until resumed or skipped.
        while (paused && !cancelled)
        {
            yield return null;
        }
        paused = false;
        isReplay = false;
        if (replayHeaderController != null)
        {
            replayHeaderController.Destroy();
            replayHeaderController = null;
        }

        float minLat;
        float minLon;
        float maxLat;
        float maxLon;

        run.GetBounds(out minLat, out minLon, out maxLat, out maxLon);

        // Fits the camera to the run's bounds plus the offset, animated only when not skipped.
        hexMapView.CenterOnSquare(minLat, minLon, maxLat, maxLon, centerOffset, !cancelled);

        StartAvatarTrack();

        done();
    }

    void SimulateBattle(int runSeed, PlayerModel targetWithEmpire, int x, int y, float speed, BigInteger coinPerHex)
    {
        // Hexes the world state doesn't know are skipped without a battle.
        var hex = stateManager.worldState.GetHex(x, y);
        if(hex != null)
        {
            SimulateBattle(runSeed, targetWithEmpire, hex, speed, coinPerHex);
        }
    }

    void SimulateBattle(int runSeed, PlayerModel targetWithEmpire, HexModel hex, float speed, BigInteger coinPerHex)
    {
        // Runs at most once per hex key. The result is stored before display, so a view added
        // later can still pick it up through HexFromModel or Update.
        if (!battles.ContainsKey(hex.key))
        {
            int x = hex.x;
            int y = hex.y;
            HexView hexView = hexMapView.HexViewAtIndex(x, y);

            //Process it and store result
            BattleResult battleResult = stateManager.worldState.Battle(runSeed, targetWithEmpire, x, y, speed);
            battles.Add(hex.key, battleResult);

            //Apply result if for now, otherwise will be processed later
            if (hexView != null)
            {
                ShowBattleResult(hexView, coinPerHex);
            }
            else
            {
                missingBattles.Add(hex.key);
                Debug.LogWarning("Missing battle!");
            }
        }
    }

    void ShowBattleResult(HexView view, BigInteger coinPerHex)
    {
        view.showAtAllZoom = true;
        // When castles can be captured, the hex is marked run over and its castle marker is
        // removed.
        view.isRunnedOver = cacheCanCaptureCastle;
        
        if(view.hexModel.castle != null && cacheCanCaptureCastle)
        {
            view.RemoveMapIndicator<CastleIndicatorView>();
        }

        view.HideCrate();
        view.Bump();
        view.SetMaterial(ColorFactory.battleSuccessMaterial);

        if (withEmpire)
        {
            view.ShowControlPointIndicator(coinPerHex);
        }
    }

    /// <summary>
    /// Zoom by run radius, e.g. 900 gives 15, 3000 gives 14, 5000 gives 13.
    /// </summary>
    static int GetReplayZoomLevel(float radius)
    {
        if (radius < 1000)
        {
            return 15;
        }
        else if (radius < 5000)
        {
            return 14;
        }
        else
        {
            return 13;
        }

    }
}
