/*
 * Holds a player's saved profile: identity, tutorial flags, version markers, the heart (energy)
 * counter, premium items and the settlement tile. Runs, empire hexes and castles are marked
 * NonSerialized, so they are left out of the save and must be attached after loading. Validate
 * repairs nulls and clamps values after a load. lastRun, runCount, AddRun and HexCount dereference
 * those lists without null checks, so Validate has to run first with the matching expect flags.
 * Hearts count down from GameDesign's maxHeart, and lastHeartDate marks when regeneration started;
 * it is -1 while the counter is full. The settlement is marked by a non-empty hexTile string of
 * the form "tileX:tileY".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mapbox.VectorTile.Geometry;
using PRISAREN.Tutorial;
using UniRx;
using UnityEngine;

/// <summary>
/// Validate removes duplicate entries from tutorialFlags, and ResetFlags or SkipTutorial replace
/// the lists wholesale.
/// </summary>
[Serializable]
public class PlayerFlagModel
{
    public bool       canRun;
    public List<int>    tutorialFlags;
    public List<string> claimedAchievements;

    public bool goalsUnlocked;
    public bool towerOnboarded;
}

[Serializable]
public class PlayerModel
{
    public const string DEFAULT_NAME = "unnamed player";
    public const int    MAX_NAME_SIZE = 16;
    public const int    MIN_NAME_SIZE = 3;    
    public        string userId;
    public        string email;
    public        string password;

    public string cohort;
    public bool   tester;

    public string           name;
    public int              sessionCount = 1;
    public PlayerFlagModel flags;

    /// <summary>
    /// A value of -1 means no run cooldown is active (see UnderRunCooldown).
    /// </summary>
    public long lastRunTime = -1;
    public long creationDate;

    public int  accountCreatedInMajor;
    public int  accountCreatedInMinor;
    public int  lastCheckReleaseNotesInMajor;
    public int  lastCheckReleaseNotesInMinor;
    
    public bool useImperial;
    public int  heart;
    public long lastHeartDate;

    [NonSerialized] public List<RunSummaryModel> runs;
    [NonSerialized] public List<ExternalRunModel> externalRuns;
    public List<string>          iaps;
    public int                   premium;
    public int                   totalPremiumOwned;
    public int multiplierBoughtCount;
    public List<string>          premiumItems;
    public string                hexTile;
    public int                   tileX, tileY;
    public int                   settlementX, settlementY;
    public string                stravaToken;
    /// <summary>
    /// A new player starts with full hearts and empty flag lists. runs, empireHexes and castles
    /// stay null until they are attached or until Validate creates them. lastHeartDate starts at
    /// creationDate, and Validate turns it into -1 because the hearts are full.
    /// </summary>
    public static PlayerModel CreateNewPlayer(long creationDate, string userId)
    {
       return new PlayerModel
       {
           creationDate = creationDate,
           flags = new PlayerFlagModel
           {
               goalsUnlocked      = false,
               towerOnboarded     = false,
               canRun             = false,
               tutorialFlags      = new List<int>(),
               claimedAchievements= new List<string>()
           },
           accountCreatedInMajor = Consts.versionMajor,
           accountCreatedInMinor = Consts.versionMinor,
           lastCheckReleaseNotesInMajor = Consts.versionMajor,
           lastCheckReleaseNotesInMinor = Consts.versionMinor,
           userId                       = userId,
           name                  = DEFAULT_NAME,
           heart                 = GameDesign.design.maxHeart,
           lastHeartDate         = creationDate,
           premium               = 0,
       };
    }
    /// <summary>
    /// A null purchase list counts as not bought.
    /// </summary>
    public bool HasBoughtStarterPack() { return iaps != null && iaps.Contains(IAPManager.productIdStarter); }
    
    /// <summary>
    /// Marks every step in TutorialStepID.FLAGS as done. It copies that list, so later edits to the
    /// player's flags do not touch the shared list. towerOnboarded is left as it was.
    /// </summary>
    public void SkipTutorial()
    {
        Debug.LogWarning("[PlayerModel] Setting flags to skip onboarding");
        if (flags == null) flags = new PlayerFlagModel();

        flags.goalsUnlocked      = true;
        flags.canRun             = true;
        flags.tutorialFlags      = new List<int>(TutorialStepID.FLAGS);
        flags.claimedAchievements = new List<string>();
    }

    /// <summary>
    /// Clears the goals, run permission, tutorial steps and claimed achievements; towerOnboarded is
    /// left untouched.
    /// </summary>
    public void ResetFlags()
    {
        Debug.LogWarning("[PlayerModel] Reset all flags");
        if (flags == null) flags = new PlayerFlagModel();

        flags.goalsUnlocked      = false;
        flags.canRun             = false;
        flags.tutorialFlags      = new List<int>();
        flags.claimedAchievements = new List<string>();
    }
    /// <summary>
    /// Each expect flag both creates the missing list and validates its contents. The heart and
    /// premiumItems fixes below always run whatever the flags are.
    /// </summary>
    public void Validate(bool expectRuns, bool expectEmpire, bool expectFlags)
    {
        // An empty id is only logged here, not replaced.
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("[PlayerModel] UserId can't be null");
        }

        if (expectRuns)
        {
            if (runs == null) runs = new List<RunSummaryModel>();
            foreach (var r in runs) r.Validate();
            if (bestTerrainAffected == null)
                bestTerrainAffected = new Dictionary<TerrainType, int>();
        }

        if (expectEmpire)
        {
            if (empireHexes == null) empireHexes = new List<PlayerHexModel>();
            ValidateEmpire();
        }

        if (expectFlags)
        {
            // A null tutorial list triggers a full ResetFlags, which also sets goalsUnlocked and
            // canRun to false and clears claimedAchievements.
            if (flags == null || flags.tutorialFlags == null)
                ResetFlags();

            flags.tutorialFlags = flags.tutorialFlags.Distinct().ToList();
            if(flags.claimedAchievements == null) flags.claimedAchievements = new List<string>();
            // A player who already has a settlement is always allowed to run, even if the flags
            // said otherwise.
            if (this.HasSettlement())
                flags.canRun      = true;
        }

        // Clamps hearts to the maximum. With a full counter no regeneration is pending, so the
        // date becomes -1. Otherwise a date in the future is pulled back to now.
        heart = Math.Min(heart, GameDesign.design.maxHeart);
        if (heart == GameDesign.design.maxHeart)
        {
            lastHeartDate = -1;
        }
        else if (lastHeartDate > MainManager.clockManager.seconds)
            lastHeartDate = MainManager.clockManager.seconds;

        if (premiumItems == null)
            premiumItems = new List<string>();
    }

    /// <summary>
    /// Rebuilds the settlement from the first settlement hex in the empire, so a stale saved
    /// hexTile is overwritten or cleared.
    /// </summary>
    private void ValidateEmpire()
    {
        if (empireHexes == null)
        {
            Debug.LogError("[PlayerModel] Trying to validate player's empire when he has no empire.");
            return;
        }
        var settlementHex = empireHexes.Find(h => h.IsSettlement());
        if (settlementHex != null)
        {
            SetSettlement(settlementHex.x, settlementHex.y);
        }
        else
        {
            ClearSettlement();
        }
    }

    public static void ValidateList(IEnumerable<PlayerModel> players, bool expectRuns, bool expectEmpire, bool expectFlags)
    {
        foreach (var p in players) p.Validate(expectRuns, expectEmpire, expectFlags);
    }

    public bool UnderRunCooldown { get { return lastRunTime != -1; } }
    /// <summary>
    /// Returns the last element of the list, which is the most recently added run because AddRun
    /// appends.
    /// </summary>
    public RunSummaryModel lastRun { get { return runs.Count > 0 ? runs[runs.Count - 1] : null; } }
    public int             runCount { get { return runs.Count; } }
    public void AddRun(RunSummaryModel run) { runs.Add(run); }
    /// <summary>
    /// Caps the counter at maxHeart; lastHeartDate is not changed.
    /// </summary>
    public void AddHeart(int count)
    {
        heart = Mathf.Min(heart + count, GameDesign.design.maxHeart);
    }

    /// <summary>
    /// The regeneration timer starts only when the counter leaves the full state. With a maximum of
    /// 5, hearts 5 become 4 and lastHeartDate is set to now; hearts 4 become 3 and the date is
    /// kept. At 0 nothing changes and the method returns false.
    /// </summary>
    public bool ConsumeHeart()
    {
        if (heart == 0) return false;
        if (heart == GameDesign.design.maxHeart) lastHeartDate = MainManager.clockManager.seconds;
        heart--;
        return true;
    }

    public void ConsumeAllHeart()
    {
        if (heart == 0) return;
        if (heart == GameDesign.design.maxHeart) lastHeartDate = MainManager.clockManager.seconds;
        heart = 0;
    }

    /// <summary>
    /// Seconds left before the next heart: with hourPerHeart 2 and 1000 s elapsed since
    /// lastHeartDate, the result is 7200 - 1000 = 6200. The result goes negative once that time has
    /// passed.
    /// </summary>
    public long RemainingHeartCooldown() { return (long) (GameDesign.design.hourPerHeart * 3600) - (MainManager.clockManager.seconds - lastHeartDate); }

    public int HexCount { get { return empireHexes.Count; } }
    public int GetCastleLostAndOwnedCount() { return castles == null ? 0 : castles.Count; }

    [NonSerialized] public List<PlayerHexModel> empireHexes;
    [NonSerialized] public List<CastleModel> castles;
    [NonSerialized] public ReactiveCollection<CastleModel> reactCastles;
    public int empireSize;
    public Dictionary<TerrainType, int> bestTerrainAffected;

    public Point GetHexTilePosition()
    {
        return new Point(tileX, tileY);
    }

    /// <summary>
    /// Integer division maps the hex coordinate to its tile. If HEX_TILE_SIZE were 64, x = 130
    /// would give tileX 2. hexTile then becomes "2:tileY", which is what HasSettlement tests.
    /// </summary>
    public void SetSettlement(int x, int y)
    {
        this.settlementX = x;
        this.settlementY = y;
        this.tileX       = x / Consts.Map.HEX_TILE_SIZE;
        this.tileY       = y / Consts.Map.HEX_TILE_SIZE;
        this.hexTile     = tileX + ":" + tileY;
    }

    /// <summary>
    /// Only hexTile is cleared, so settlementX/Y and tileX/Y keep their old values and should not
    /// be read when HasSettlement is false.
    /// </summary>
    public void ClearSettlement()
    {
        this.hexTile = null;
    }

    public bool HasSettlement()
    {
        return !string.IsNullOrEmpty(this.hexTile);
    }

    /// <summary>
    /// Returns -1 when no runs are attached, not 0.
    /// </summary>
    public float totalRunDistance
    {
        get
        {
            if (runs == null) return -1;
            var result = 0f;
            foreach (var run in runs)
            {
                result += run.distanceRun;
            }
            return result;
        }
    }

    public float totalRunDuration
    {
        get
        {
            if (runs == null) return -1;
            var result = 0f;
            foreach (var run in runs)
            {
                result += run.duration;
            }
            return result;
        }
    }

    public TimeSpan TimeSinceCreation(long currentDate)
    {
        return TimeSpan.FromSeconds(currentDate - creationDate);
    }

    /// <summary>
    /// The analytics alias is sent only once the player has picked a name other than the default.
    /// </summary>
    public void SetAnalyticsAlias()
    {
        if (name != DEFAULT_NAME)
            mixpanel.Mixpanel.Alias(name);
    }
}
