/*
 * Tracks a GPS run as a state machine that moves from OFF to RUNNING to RUN_END and back to OFF.
 * It turns location samples into a point path, a list of distinct hexes crossed, distance, speed
 * figures and per-kilometre or per-mile splits. While running, Update polls the background
 * location service and feeds samples, oldest first, into UpdatePosition, which smooths them with a
 * Kalman filter, fills long gaps with interpolated points and passes each point to NewPoint for
 * the bookkeeping. Run state is cached in the local save so StartRun can resume it, EndRun has the
 * world state score the run, and SubmitRun applies the rewards. SplitCalculator converts
 * cumulative distance and elapsed time into split durations.
 */
using PRISAREN.API;
using RAE.Location;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UnityEngine;

public class RunState : State
{
    #region Api

    /// <summary>
    /// Set to true by every run start, whether fresh, resumed or processed; nothing in this class
    /// sets it back to false.
    /// </summary>
    public static bool runOccurred;

    public event Action onRunStarted;
    public delegate void OnNewRunPoint(float lat, float lon);
    public delegate void OnRunStarted();
    /// <summary>
    /// Raised once for each hex not already in hexPath, and again for every stored hex when a
    /// backup is resumed; the HexModel is null when the world has no hex at those coordinates.
    /// </summary>
    public event Action<HexModel, RunHexModel> onWalkOnHex;
    /// <summary>
    /// Raised for every path point, interpolated ones included, and replayed for all backup points
    /// on resume so listeners can redraw the path.
    /// </summary>
    public event OnNewRunPoint onNewRunPoint;
    /// <summary>
    /// Only raised when Consts.DEBUG is set; the bool is true when the sample carried its own
    /// timestamp, meaning it came from background polling.
    /// </summary>
    public event Action<float, float, bool> onNewPollPoint;
    public event Action<RunSummaryModel> onRunEnd;
    public event Action<RunSummaryModel> onRunSubmit;
    public delegate void OnRunForget(bool dueToCheating);
    /// <summary>
    /// This class only raises it with false, from EndRunAndForget.
    /// </summary>
    public event OnRunForget onRunForget;
    public event Action onCanRunAgain;
    public event Action onShowHeader;


    /// <summary>
    /// The other player being targetted for a raid. Is null if it's a normal run.
    /// </summary>
    public PlayerModel targetPlayer { get; private set; }

    /// <summary>
    /// A fresh run uses the current clock second, and a resumed run restores the seed from its
    /// backup.
    /// </summary>
    public int runSeed { get; private set; }

    //Monitor variable
    public int castleCount { get; private set; }
    /// <summary>
    /// Counted in NewPoint only while onWalkOnHex has a subscriber, and reset to 0 on resume
    /// without being rebuilt, unlike castleCount.
    /// </summary>
    public int crateCount { get; private set; }
    //End of monitor

    public RunModelState state { get { return _state; } }

    /// <summary>
    /// If true a run can be resumed from a backup. (Use ResumeRun to do this)
    /// If the cache is erased then this goes false again.
    /// </summary>
    public bool hasBackup { get { return runBackup != null; } }
    /// <summary>
    /// The player that loaded before run was terminated suddeninly.
    /// </summary>
    public string backupRunTarget { get { return runBackup != null ? runBackup.targetPlayerId : null; } }
    /// <summary>
    /// When new run starts, if this is true the person can imediatly end the run.
    /// hasBackup must be true.
    /// </summary>
    public bool isBackupOld
    {
        get
        {
            // Needs a backup first; the age rule itself lives in RunBackupModel.IsOld.
            return hasBackup && runBackup.IsOld(clockManager);
        }
    }

    /// <summary>
    /// Amount of hexes run through
    /// </summary>
    public int hexesRunThroughCount
    {
        get
        {
            // Equals the number of distinct hexes, because NewPoint only appends hexes that are
            // not already in the list.
            return hexPath.Count;
        }
    }

    public TimeSpan runDuration
    {
        get
        {
            // For example, with startGlobalSecond 1000 and seconds at 1600 this gives 10 minutes;
            // for a processed run the start is the earliest point's timestamp.
            return TimeSpan.FromSeconds(seconds - startGlobalSecond);
        }
    }

    public bool isRaid { get { return targetPlayer != null; } }

    public float averageSpeed
    {
        get
        {
            // Time-weighted mean of point speeds, updated in NewPoint.
            return _averageSpeed;
        }
    }

    public float maxSpeed
    {
        get
        {
            // Highest value of the 20-sample moving average of speed, not of any single sample.
            return _maxSpeed;
        }
    }

    public float currentSpeed
    {
        get
        {
            // Distance divided by elapsed time between the two most recent points.
            return _currentSpeed;
        }
    }

    public float distance
    {
        get
        {
            return _distance;
        }
    }

    public List<int> splits
    {
        get
        {
            // Returns the calculator's live list, the same instance that SaveRunToBackup stores.
            return splitCalculator.splits;
        }
    }

    #endregion

    #region State management

    private RAE.Location.BgLocationService bgLocationService;

    /// <summary>
    /// Must run before StartRun, because the location service and split calculator used there are
    /// created here.
    /// </summary>
    public override void Initialize()
    {
        _state = RunModelState.OFF;
        bgLocationService = LocationServiceFactory.GetService();
        splitCalculator = new SplitCalculator();
    }


    public override void Update()
    {
        // Polling only happens while RUNNING; in RUN_END the clock and location service are left
        // alone.
        if (_state == RunModelState.RUNNING) {
            clockManager.Update();
            long seconds = clockManager.seconds;
            if (seconds - lastBackgroundPoll > Consts.Run.GPS_POLL_PERIOD)
            {
                // At the start of a fresh run with no hex yet, the foreground location is injected
                // so a first point exists before background samples arrive; passing time 0 makes
                // it use the current second.
                if (hexPath.Count == 0 && seconds - startGlobalSecond < 5)
                {
                    UpdatePosition(true, locationManager.lat, locationManager.lon, 0, 0, 0);
                }
                //query background location service
                string data = bgLocationService.getLocations(lastBackgroundPoll * 1000);
                // JsonUtility cannot parse a top-level JSON array, so the array is wrapped as the
                // text field of an object.
                BackgroundLatLon[] locations = JsonUtility.FromJson<BackgroundLatLonArray>("{ \"text\":" + data + "}").text;
                // Moved forward before the samples are processed, so the next request starts from
                // this poll.
                lastBackgroundPoll = seconds;
                if (locations != null)
                {
                    // Sorting by time matters because UpdatePosition drops any sample older than
                    // the last path point.
                    var orderedLocations = locations.OrderBy(p => p.time);
                    foreach (BackgroundLatLon pos in orderedLocations)
                    {
                        // Milliseconds are divided down to seconds; a nonzero time also marks the
                        // point as coming from polling.
                        UpdatePosition(true, (float)pos.latitude, (float)pos.longitude, (float)pos.accuracy, pos.time / 1000);
                    }
                }
            }
        }
    }

    public override void LoadFromCache()
    {
        // If Validate throws, the backup is discarded, so hasBackup becomes false and no resume is
        // offered.
        runBackup = LocalSave.save.GetRunBackup();
            try
            {
                if (runBackup != null)
                {
                    runBackup.Validate();
                }
            }
            catch
            {
                Debug.LogWarning("[RunState] RunBackUp is malformed");
                runBackup = null;
            }
    }

    public override void SaveToCache()
    {
        // In OFF the existing cached backup is left untouched.
        if (_state == RunModelState.RUNNING || _state == RunModelState.RUN_END)
        {
            SaveRunToBackup();

        }
    }

    /// <summary>
    /// Saves the run to a backup so it can be resumed later.
    /// Note that will delete all information
    /// </summary>
    public void SaveRunToBackup()
    {
        if (_state == RunModelState.RUNNING || _state == RunModelState.RUN_END)
        {
            LocalSave.save.CacheRunBackup(new RunBackupModel() {

                targetPlayerId = targetPlayer?.userId,
                runSeed = runSeed,

                lastHex = lastHex,
                path = path,
                splits = splitCalculator.splits,
                hexPath = hexPath,
            
                startGlobalSecond = startGlobalSecond,
                lastBackgroundPolling = lastBackgroundPoll,
                isFirstPoint = isFirstPoint,
                averageSpeed = averageSpeed,
                maxSpeed = maxSpeed,
                distance = distance
            });
        }
    }

    /// <summary>
    /// Removes the backup, use when a run concludes in a correct way
    /// </summary>
    public void ClearRunBackup()
    {
        // Clears both the in-memory copy and the saved one, so hasBackup becomes false.
        runBackup = null;
        LocalSave.save.ClearRunBackup();
    }

    /// <summary>
    /// Starts a run.
    /// If useBackup is false it resets the backup.
    /// (if the current backup is null it does the same)
    /// </summary>
    /// <param name="target"></param>
    /// <param name="useBackup"></param>
    /// <param name="ignoreCooldown">true for a run processed afterwards (ProcessRun)</param>
    public void StartRun(PlayerModel target, bool useBackup, bool ignoreCooldown = false)
    {
        //We only use the backup when requested, if not we nulify the backup
        if (!useBackup)
        {
            // Clearing first means the private overload gets a null backup and starts a fresh run.
            ClearRunBackup();
        }
        StartRun(target, runBackup, ignoreCooldown);

    }

    /// <summary>
    /// The guards run in order and each logs and returns before any state changes: a run already
    /// active, cooldown, a target that is not the loaded other player, and a backup whose target id
    /// does not match.
    /// </summary>
    private void StartRun(PlayerModel target, RunBackupModel backup, bool ignoreCooldown)
    {
        if (_state != RunModelState.OFF) {
            Debug.LogError("[RunState] Trying to start a new run but a run is already taking place");
            return;
        }
        // Cooldown only blocks fresh runs; resumed runs and ProcessRun bypass it.
        if (stateManager.worldState.currentPlayer.UnderRunCooldown && backup == null && !ignoreCooldown) {
            Debug.LogError("[RunState] Can't run: current player is under run cooldown");
            return;
        }
        // Uses reference equality, so the target must be the exact instance held by worldState.
        if (target != null && stateManager.worldState.otherPlayer != target) {
            Debug.LogError("[RunState] Trying to raid a player that is not loaded in state");
            return;
        }
        if (backup != null && target != null  && target.userId != backup.targetPlayerId)
        {
            Debug.LogError("[RunState] Incoherent backup: backup target playerId is different from that of the PlayerModel provided");
            return;
        }

        if (backup != null)
        {
            // An exception from Validate propagates to the caller here, before runOccurred or any
            // run field is changed.
            backup.Validate();
        }

        RunState.runOccurred = true;
        bgLocationService.start();
        _state = RunModelState.RUNNING;

        // Every slot is seeded with 3, so the moving average starts from a baseline; for example,
        // a first sample of 6 gives (19×3+6)/20 = 3.15 rather than 0.3.
        lastSpeedLength = lastSpeeds.Length;
        for (int i = 0; i < lastSpeedLength; ++i)
        {
            lastSpeeds[i] = 3;
        }

        /*This could be in if(backup != null) although it makes no harm
         * doing it again in case 
         */
        targetPlayer = target;

        // Seeded with the foreground location and the current time in milliseconds, the unit
        // Process expects.
        kalman = new KalmanLatLong(10f);
        kalman.SetState(
            locationManager.lat,
            locationManager.lon,
            locationManager.horizontalAccuracy,
            seconds * 1000
        );

        if (backup != null) {

            runSeed = backup.runSeed;
            // Setup rebuilds the cumulative split distance and duration from the saved splits, so
            // later splits continue from where the backup stopped.
            splitCalculator.Setup(backup.splits != null ? backup.splits : new List<int>(), currentPlayer.useImperial);
            path = backup.path;
            hexPath = backup.hexPath;
            lastHex = backup.lastHex;

            startGlobalSecond = backup.startGlobalSecond;
            lastBackgroundPoll = backup.lastBackgroundPolling;

            _averageSpeed = backup.averageSpeed;
            _maxSpeed = backup.maxSpeed;
            _currentSpeed = 0;
            _distance = backup.distance;

            isFirstPoint = backup.isFirstPoint;

        }
        else {
            //clear the bgLocatioManager's list, this is good if used when the app was killed
            //& restarted, otherwise it could create artificial GPS signals
            locationManager.ClearBackgroundLatLon();

            // The current clock second becomes the seed for a fresh run.
            runSeed = (int)seconds;
            splitCalculator.Setup(new List<int>(), currentPlayer.useImperial);
            path = new List<RunPointModel>();
            hexPath = new List<RunHexModel>();
            lastHex = null;

            startGlobalSecond = seconds;
            lastBackgroundPoll = seconds;

            isFirstPoint = true;

            _averageSpeed = 0;
            _maxSpeed = 0;
            _currentSpeed = 0;
            _distance = 0;
        }

        // On resume castleCount is rebuilt from hexPath below, but crateCount stays 0.
        castleCount = 0;
        crateCount = 0;

        //Api call before start resumption of run or end of run
        if(onRunStarted != null)
            onRunStarted();

        // Resuming replays saved points and hexes through the events so listeners rebuild their
        // view, but only when subscribers exist.
        if (backup != null)
        {
            //Resumed run
            if(onNewRunPoint != null)
            {
                foreach (var pathPoint in backup.path)
                {
                    onNewRunPoint((float)pathPoint.lat, (float)pathPoint.lon);
                }
            }
            if (onWalkOnHex != null)
            {
                var world = stateManager.worldState;
                foreach (RunHexModel runHex in hexPath)
                {
                    if (runHex != null)
                    {
                        HexModel hex = world.GetHex(runHex.x, runHex.y);
                        if (hex != null)
                        {
                            if(hex.castle != null)
                            {
                                castleCount++;
                            }
                        }
                        onWalkOnHex(hex, runHex);
                    }
                }
            }
            // A stale backup is ended at once; if EndRun rejects the run or waits on a popup, the
            // run stays RUNNING, and the backup is cleared either way.
            if (backup.IsOld(clockManager))
            {
                EndRun();
            }
            ClearRunBackup();
        } else
        {
            // New run
            if (currentPlayer != null && currentPlayer.runCount > 0)
            {
                // Crates are added only for a player who already has at least one run.
                stateManager.worldState.AddCrates();
            }
        }
        // Sent for fresh and resumed runs alike.
        Analytics.Track("Start_Run", new Dictionary<string, object> {
            { "Castles_Owned", stateManager.worldState.economy.reactCastleCount.Value },
        });
    }

    /// <summary>
    /// Abandons the run without scoring it and does not check the current state, so it also works
    /// from RUN_END.
    /// </summary>
    public void EndRunAndForget()
    {
        Analytics.Track("Run_Declined", new Dictionary<string, object> {
            { "Reason", "Cancelled" },
        });
        stateManager.worldState.AddHeart();
        stateManager.worldState.RemoveCrates();
        ClearRunBackup();
        bgLocationService.stop();
        _state = RunModelState.OFF;
        onRunForget?.Invoke(false);
        targetPlayer = null;
    }

    /// <summary>
    /// Processes the run regardless of offline or online mode
    /// (ignores time constraint). AKA convert a running into a valid RunPointsPayload
    /// </summary>
    public void ProcessRun(string id, List<RunPointModel> points)
    {
        // Replays already-recorded points as a complete run: it starts a fresh run that ignores
        // cooldown, feeds the points without Kalman smoothing, then scores them directly.
        if (_state != RunModelState.OFF) {
            Debug.LogError("[RunState] Trying to process a run but a run is already taking place");
            return;
        }
        StartRun(null, false, true);
        // Overrides the start time StartRun set to the current second, so elapsed times and
        // averages are measured from the first recorded point.
        if (points.Count > 0) startGlobalSecond = (long)points.Min(p => p.timestamp); // the points are from the past
        foreach(RunPointModel rp in points.OrderBy(p => p.timestamp) )
        {
            // Each point supplies its own timestamp and velocity; a velocity of 0 is replaced with
            // the current computed speed.
            UpdatePosition(false, (float)rp.lat, (float)rp.lon, (float)rp.horizontalAccuracy, rp.timestamp, rp.velocity);
        }
        bgLocationService.stop();
        // Moving straight to RUN_END skips the minimum-hex and cheat checks that EndRun applies.
        _state = RunModelState.RUN_END;
        int durationRunning = 0;
        if (points.Count >= 2)
        {
            // Duration is the span between the earliest and latest timestamps; with fewer than two
            // points it stays 0.
            durationRunning = (int)(points.Max(p => p.timestamp) - points.Min(p => p.timestamp));
        }
        runSummary = stateManager.worldState.ProcessHexRun(
            runSeed, 
            currentPlayer, 
            null, 
            hexPath, 
            path, 
            splitCalculator.splits, 
            maxSpeed,
            durationRunning,
            false,
            false
        );
        //Non offline only stuff
        runSummary.coinsCollected = stateManager.worldState.economy.GetCoinsCollectedDuringRun(runSummary.hexesAffectedCount);

        runSummary.isCheating = false;//If offline we are in trust mode
        runSummary.isAdmittedCheating = false;
        onRunEnd?.Invoke(runSummary);
        Analytics.Track("Strava_Run", new Dictionary<string, object> {
            { "Distance", runSummary.distanceRun / 1000f },
            { "Time", runSummary.duration / 3600f }, //hours
            { "Reward", runSummary.coinsCollected.ToNumberString().Length }, //digits
            { "Castles_Captured", runSummary.castlesClaimedCount },
            { "Cheat", (runSummary.isAdmittedCheating ? "Admitted" : runSummary.isCheating ? "Yes" : "No") },
            { "Hexes", hexPath.Count },
            { "Is_Loop", (runSummary.hexSurrounded != null && runSummary.hexSurrounded.Count > 0) },
            { "Gem_Collected", runSummary.crateCount }
        });
    }

    public void EndRun()
    {
        // Only acts on an active run, so repeated calls after it ends do nothing.
        if (_state != RunModelState.RUNNING) return;

        // && binds tighter than ||, so DEBUG alone is enough; otherwise the run needs the minimum
        // hex count, nonzero elapsed time and at least one point.
        if (Consts.DEBUG || hexesRunThroughCount >= Consts.Run.MIN_HEX_PER_RUN
            && seconds != startGlobalSecond
            && path.Count > 0)
        {
            bgLocationService.stop();
            // Scoring is wrapped in a closure so it can run at once or later from a popup button;
            // until a button is pressed the run stays RUNNING with location tracking stopped.
            Action<bool, bool> endAction = (bool cheating, bool playerClaim) =>
            {

                _state = RunModelState.RUN_END;
                WorldState w = stateManager.worldState;
                runSummary = w.ProcessHexRun(
                    runSeed,
                    currentPlayer,
                    targetPlayer,
                    hexPath,
                    path,
                    splitCalculator.splits,
                    maxSpeed,
                    (int)runDuration.TotalSeconds,
                    cheating,
                    playerClaim
                );
                // Runs flagged as cheating earn zero coins.
                runSummary.coinsCollected = cheating ? 0 : w.economy.GetCoinsCollectedDuringRun(runSummary.hexesAffectedCount);
                var t = new Dictionary<string, object>{
            { "Distance", runSummary.distanceRun / 1000f },
            { "Time", runSummary.duration / 3600f },//hours
            { "Reward", runSummary.coinsCollected.ToNumberString().Length }, //digits
            { "Castles_Captured", runSummary.castlesClaimedCount },
            { "Cheat", (runSummary.isAdmittedCheating ? "Admitted" : runSummary.isCheating ? "Yes" : "No") },
            { "Hexes", hexPath.Count },
            { "Is_Loop", (runSummary.hexSurrounded != null && runSummary.hexSurrounded.Count > 0) },
            { "Gem_Collected", runSummary.crateCount }
        };
                Analytics.Track("End_Run", t);

                // runCount of 0 or 1 marks the first or second run for the first-time-user
                // tracking.
                if (stateManager.currentPlayer.runCount == 0)
                {
                    Analytics.TrackFTUE("First_Run", t);
                }
                else if (stateManager.currentPlayer.runCount == 1)
                {
                    Analytics.TrackFTUE("Second_Run", t);
                }
                onRunEnd?.Invoke(runSummary);
            };
            int suspicousness;
            if (splitCalculator.splits.Count == 0)
            {
                suspicousness = 0;
            } else
            {
                // splitLength divided by a split's seconds gives that split's average speed; a
                // 0-second split counts as splitLength. For example, a 1000 split in 200 s gives
                // 5, which counts if it is at least CHEAT_AVG_RUN_SPEED.
                int suspicousCount = splitCalculator.splits.Select((split) => split == 0 ? splitCalculator.splitLength : splitCalculator.splitLength / split).Count((splitSpeed) => splitSpeed >= Consts.Run.CHEAT_AVG_RUN_SPEED);
                // Fewer than three fast splits scores 0; three or more score 2.
                suspicousness = suspicousCount < 3 ? 0 : 2;
            }
            // A player's first run is never questioned.
            if (Consts.DEBUG || currentPlayer.runCount == 0 || suspicousness == 0)
            {
                endAction(false, false);
            }
            else if (suspicousness == 1 || suspicousness == 2)
            {
                // Either answer scores the run as cheating; only the second also passes true as
                // the player's own claim.
                uiManager.popup.ShowGenericPopup(GenericPopupModel.Base, "Woah There", "Wow, that was quick! Were you on foot the whole time, or did you use some form of transportation? (You'll keep your run, we just want to improve our detection methods)", "I was running!", "Transport used",
                () =>
                {
                    endAction(true, false);
                },
                () =>
                {
                    endAction(true, true);
                });
            }
        }
        else
        {
            // A run that is too short keeps RUNNING, and the player can carry on.
            uiManager.popup.ShowGenericPopup(GenericPopupModel.Base, "run too short", "You need to run over at least " + Consts.Run.MIN_HEX_PER_RUN + " hexes before you can complete a run.", "ok");
        }
    }

    /// <summary>
    /// Only applies in RUN_END. Doubling multiplies coins by 2 and sharing triples crates, so 5
    /// crates become 15.
    /// </summary>
    public void SubmitRun(bool doubleEarning, bool hasShared)
    {
        if(_state == RunModelState.RUN_END)
        {
            if (doubleEarning)
            {
                runSummary.coinsCollected *= 2;
            }
            if (hasShared)
            {
                runSummary.crateCount *= 3;
            }
            StartCoroutine(SubmitRunAnimation());
        }
    }

    private System.Collections.IEnumerator SubmitRunAnimation()
    {
        // StartCoroutine runs this body up to the first yield straight away, so the state is OFF
        // before SubmitRun returns and a second call does nothing.
        ClearRunBackup();

        //Reset state
        _state = RunModelState.OFF;

        currentPlayer.lastRunTime = seconds;
        // Castles are captured only when the economy allows it and the run is not flagged as
        // cheating.
        stateManager.worldState.ApplyRunEffects(currentPlayer, targetPlayer, runSummary, true, stateManager.worldState.economy.CanCaptureCastle() && !runSummary.isCheating);
        targetPlayer = null;
        stateManager.worldState.RemoveCrates();
        runSummary.requireSend = true;
        // Marks the summary and world state for upload; the send itself happens elsewhere.
        stateManager.worldState.sendToServerASAP = true;
        if(onShowHeader != null)
        {
            onShowHeader();
        }

        yield return new WaitForSeconds(0.2f);

        if (!runSummary.coinsCollected.IsZero)
        {
            ResourceRewardPopupView.CreateCoinReward(HeaderView.CACHE_coinIndicator, runSummary.coinsCollected);

            yield return new WaitForSeconds(2.5f);
            // Coins are credited only after the 2.5-second reward animation, so the header updates
            // once the popup has played.
            stateManager.worldState.economy.AddCoins(runSummary.coinsCollected);
        }


        if (runSummary.crateCount > 0)
        {
            ResourceRewardPopupView.CreateGemReward(HeaderView.CACHE_gemIndicator, runSummary.crateCount);

            yield return new WaitForSeconds(2.5f);
            // Gems follow the same pattern: animate first, then credit after the delay.
            stateManager.worldState.AddPremiumToCurrentPlayer(runSummary.crateCount);
        }


        yield return new WaitForSeconds(0.8f);

        if(runSummary.castlesClaimed != null)
        {
            foreach (Point p in runSummary.castlesClaimed)
            {
                CastleResource.Capture(p.x, p.y, MainManager.instance);
            }
        }
        // Saves after all rewards are applied, so the cache holds the final balances.
        stateManager.SaveToCache();
        
        onRunSubmit?.Invoke(runSummary);
    }

    #endregion

    #region Private logic

    /// <summary>
    /// Adds a new point to the run. Even handles detecting every hex the running point crossed.
    /// </summary>
    /// <param name="useKalman"></param>
    /// <param name="lat"></param>
    /// <param name="lon"></param>
    /// <param name="horizontalAccuracy"></param>
    /// <param name="time"></param>
    /// <param name="speed"></param>
    private void UpdatePosition(bool useKalman, float lat, float lon, float horizontalAccuracy, double time = 0, float speed = 0)
    {
        // A caller-supplied timestamp marks a polled sample; time 0 becomes the current second,
        // and speed 0 becomes the current computed speed.
        bool fromPolling = (time != 0);//Only set false if background polling adds currentPos
        time = (time == 0) ? seconds : time;
        speed = (speed == 0) ? currentSpeed : speed;

        if (useKalman)
        {
            // Kalman works in milliseconds, so the time in seconds is multiplied by 1000.
            kalman.Process(lat, lon, horizontalAccuracy, (long)(time * 1000));
            lat = (float)kalman.get_lat();
            lon = (float)kalman.get_lng();
        }
       
        RunPointModel prev = null;
        float d = 0;
        if (path.Count > 0)
        {
            prev = path[path.Count - 1];
            d = LatLonMath.CompensatedLatLonDistance((float)prev.lat, (float)prev.lon, lat, lon);
        }
        // Samples older than the last point are dropped, although the debug poll event still fires
        // for them.
        if (prev == null || time >= prev.timestamp)
        {
            // Gaps over 15 are split into equal steps; for example, d = 40 gives ceil(40/15) = 3
            // points at u = 1/3, 2/3 and 1, each about 13.3 apart, with the last landing on the
            // sample.
            if(prev != null && d > 15f)
            {
                float sLat = (float)prev.lat;
                float sLon = (float)prev.lon;
                double sTime = prev.timestamp;
                int intermediateSteps = Mathf.CeilToInt(d / 15f);

                for (int i = 1; i <= intermediateSteps; ++i)
                {
                    float u = (float)i / (float)intermediateSteps;
                    // Each step chains from the point just made, so distance and hex detection
                    // advance segment by segment; interpolated timestamps drop the fractional part
                    // of the time offset.
                    prev = NewPoint(prev, sLat + (lat - sLat) * u, sLon + (lon - sLon) * u, horizontalAccuracy, sTime + (long)((time - sTime) * u), speed);
                }
            } else
            {
                NewPoint(prev, lat, lon, horizontalAccuracy, time, speed);
            }
        }

        if (Consts.DEBUG && onNewPollPoint != null) onNewPollPoint(lat, lon, fromPolling);
    }

    /// <summary>
    /// Makes a new RunPoint instance and does all logic which needs to happen on new run points
    /// </summary>
    /// <param name="time"></param>
    /// <param name="lat"></param>
    /// <param name="lon"></param>
    private RunPointModel NewPoint(RunPointModel lastPoint, float lat, float lon, float horizontalAccuracy, double time, float speed)
    {
        int x, y;
        float d = 0;
        if (lastPoint != null)
        {
            // The first point of a run has no predecessor, so it adds no distance.
            d = LatLonMath.CompensatedLatLonDistance((float)lastPoint.lat, (float)lastPoint.lon, lat, lon);
        }

        RunPointModel point = new RunPointModel
        {
            lat = lat,
            lon = lon,
            horizontalAccuracy = horizontalAccuracy,
            timestamp = time,
            velocity = speed
        };
        path.Add(point);

        _distance += d;
        // Speed figures only update when time advances, which avoids dividing by zero for points
        // with equal timestamps.
        if (lastPoint != null && time > lastPoint.timestamp)
        {
            _currentSpeed = (float)(d / (time - lastPoint.timestamp));
            // Weights the new speed by the interval and the old average by the time before it; for
            // example, an average of 3 over 100 s followed by a speed of 5 for 10 s gives
            // (50+300)/110 ≈ 3.18.
            _averageSpeed = (float)((speed * (time - lastPoint.timestamp) + _averageSpeed * (lastPoint.timestamp - startGlobalSecond)) / (time - startGlobalSecond));
            // lastSpeeds acts as a ring buffer, and the index wraps at lastSpeedLength.
            lastSpeeds[lastSpeedIndex] = speed;
            lastSpeedIndex = (lastSpeedIndex + 1) % lastSpeedLength;
            float smoothedSpeed = 0;
            for (int i = 0; i < lastSpeedLength; ++i)
            {
                smoothedSpeed += lastSpeeds[i];
            }
            smoothedSpeed /= (float)lastSpeedLength;
            _maxSpeed = Mathf.Max(_maxSpeed, smoothedSpeed);
        }

        // Receives cumulative distance and seconds since the run start, which is what SignalPoint
        // expects.
        splitCalculator.SignalPoint(_distance, (float)(time - startGlobalSecond));

        HexGridMath.PreciseLatLonToXY(lat, lon, out x, out y);
        Point hexPos = new Point(x, y);
        // lastHex is null at run start, so the first point always goes on to the hexPath lookup.
        if (hexPos != lastHex)
        {
            lastHex = hexPos;

            //Run through ALREADY PASSED over hexes
            if (hexPath.Find((h) => h.x == x && h.y == y) == null)
            {
                // The timestamp is truncated to whole seconds for the hex record.
                RunHexModel runHexModel = new RunHexModel(x, y, (long)time, speed);
                hexPath.Add(runHexModel);

                // The hex lookup and the castle and crate counters only run when a listener
                // exists.
                if (onWalkOnHex != null)
                {
                    HexModel hex = stateManager.worldState.GetHex(x, y);

                    //Monitoring variables
                    if (hex != null)
                    {
                        if(hex.castle != null)
                        {
                            castleCount++;
                        }
                        if(hex.crate != null)
                        {
                            crateCount++;
                        }
                    }
                    //End of monitoring

                    onWalkOnHex(hex, runHexModel);
                }
            }
        }

        onNewRunPoint?.Invoke(lat, lon);
        return point;
    }

    /// <summary>
    /// Only raises onCanRunAgain for its subscribers; it changes no run state.
    /// </summary>
    public void _CanRunAgain()
    {
        if (onCanRunAgain != null)
        {
            onCanRunAgain();
        }
    }

    #endregion

    #region Private properties

    //Private run tracking

    private RunBackupModel runBackup;
    /// <summary>
    /// Filled when the run is scored and read by SubmitRun.
    /// </summary>
    private RunSummaryModel runSummary;
    /// <summary>
    /// Hex containing the last point, so NewPoint only looks up hexPath when the hex changes.
    /// </summary>
    private Point lastHex;
    /// <summary>
    /// 20-slot ring buffer of recent speeds behind the maxSpeed moving average.
    /// </summary>
    private float[] lastSpeeds = new float[20];
    /// <summary>Array of the free form path of the run</summary>
    private List<RunPointModel> path;

    /// <summary>
    /// Clock second at which the run started; all elapsed times are measured from it.
    /// </summary>
    private long startGlobalSecond;
    //Hexes loaded (Inludes hexes left by the player herself, starts with the first hex)
    /// <summary>Array of hex grid path</summary>
    private List<RunHexModel> hexPath;
    /// <summary>
    /// Clock second of the last background poll, also stored in the backup.
    /// </summary>
    private long lastBackgroundPoll;
    private bool isFirstPoint;
    SplitCalculator splitCalculator;
    /// <summary>
    /// Next slot in lastSpeeds to overwrite.
    /// </summary>
    int lastSpeedIndex;
    /// <summary>
    /// Copied from lastSpeeds.Length in StartRun, before any speed is recorded.
    /// </summary>
    int lastSpeedLength;
    float _averageSpeed;
    float _maxSpeed;
    float _currentSpeed;
    float _distance;

    /// <summary>
    /// Indicates the state of the run module
    /// </summary>
    RunModelState _state;


    /// <summary>
    /// Rebuilt on each StartRun, and only used when UpdatePosition is called with useKalman.
    /// </summary>
    KalmanLatLong kalman;
    #endregion
}

/// <summary>
/// This class can work with distance & splits for incremental data.
/// It can also work accross save and loads (states lost are exclusively splits)
/// </summary>
public class SplitCalculator
{
    /// <summary>
    /// 1609 for imperial and 1000 otherwise, in the distance units passed to SignalPoint.
    /// </summary>
    public float splitLength;
    /// <summary>
    /// Each entry is the whole-second duration of one completed split.
    /// </summary>
    public List<int> splits { get; private set; }

    /// <summary>
    /// Distance covered by the completed splits, which is splits.Count × splitLength.
    /// </summary>
    float splitDistance;
    /// <summary>
    /// Sum of the completed split durations, used as the time origin for the split in progress.
    /// </summary>
    float splitDuration;

    public SplitCalculator()
    {
    }

    /// <summary>
    /// Adopts the given list itself rather than a copy and rebuilds both totals; for example,
    /// metric splits [300, 320] give a distance of 2000 and a duration of 620.
    /// </summary>
    public void Setup(List<int> splits, bool useImperial)
    {
        this.splits = splits;
        splitLength = useImperial ? 1609 : 1000;
        splitDistance = splits.Count * splitLength;
        splitDuration = 0;
        for (int i = 0; i < splits.Count; ++i)
        {
            splitDuration += splits[i];
        }
    }

    /// <summary>
    /// Replays a point list into a fresh calculator, adding the distance between consecutive points
    /// and the seconds since the first point truncated to whole seconds; null or empty input
    /// returns an empty list.
    /// </summary>
    public static List<int> Calculate(List<RunPointModel> points, bool useImperial)
    {
        if (points == null || points.Count == 0)
        {
            return new List<int>();
        }

        SplitCalculator sc = new SplitCalculator();
        sc.Setup(new List<int>(), useImperial);
        RunPointModel previous = null;
        float currentDistance = 0;
        float currentDuration = 0;
        long startSeconds = (long)points[0].timestamp;

        foreach (var point in points)
        {
            if (previous != null)
            {
                currentDistance += LatLonMath.CompensatedLatLonDistance((float)point.lat, (float)point.lon, (float)previous.lat, (float)previous.lon);
                currentDuration = (long)(point.timestamp - startSeconds);
                sc.SignalPoint(currentDistance, currentDuration);
            }
            previous = point;
        }

        return sc.splits;
    }

    /// <summary>
    /// Treats progress since the last split boundary as constant speed and closes one split per
    /// full splitLength; for example, distance 2500 at 600 s from zero gives speed ≈ 4.17 and adds
    /// two 240-second splits, leaving distance 2000 and duration 480.
    /// </summary>
    public void SignalPoint(float currentDistance, float currentDuration)
    {
        // No time since the last boundary means no speed can be computed, so the point is ignored.
        if (currentDuration == splitDuration)
        {
            return;
        }

        float speed = (currentDistance - splitDistance) / (currentDuration - splitDuration);

        if (speed == 0)
        {
            //Don't handle this case.
            return;
        }

        // Strictly greater than, so covering exactly one split length does not close the split
        // yet.
        while (currentDistance - splitDistance > splitLength)
        {
            // The cast truncates, so split durations lose their fractional seconds.
            int dur = (int)(splitLength / speed);
            splits.Add(dur);
            splitDuration += dur;
            splitDistance += splitLength;
        }
    }
}
