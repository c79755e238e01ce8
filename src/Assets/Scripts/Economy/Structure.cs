/*
 * Tracks one purchasable, looping income building: its saved state (rank, count, manager flag,
 * loop start date, unlock level) and, once wired, reactive values the UI can observe. The
 * five-argument constructor or Load connects config data and outside streams for the clock and
 * coin balance, builds the reactive chains, then computes profit and cost. The rank-only and
 * backup constructors leave every reactive field null, so Load must run before any mutator. Each
 * mutator writes the plain field, mirrors it into its reactive twin, then reruns
 * RecalculateProfitPerLoop and RecalculateCost so derived values stay in step.
 */
using System;
using System.Numerics;
using UniRx;
using UnityEngine;

[Serializable]
public class Structure
{
    #region SAVED
    public int rank;
    public BigInteger structureCount;
    public bool hasManager;
    /// <summary>
    /// Start time of the running loop, or -1 when no loop is running; isLooping keys off this
    /// sentinel.
    /// </summary>
    public long lastLoopDate;
    public int unlockLevel;
    #endregion

    /// <summary>
    /// Sets only the saved fields; economyInfo, info and all reactive fields stay null until Load
    /// is called.
    /// </summary>
    public Structure(int rank)
    {
        this.rank = rank;
        this.structureCount = new BigInteger(0);
        this.hasManager = false;
        lastLoopDate = -1;
        unlockLevel = 0;
    }

    #region NONSAVED
    [NonSerialized]
    public EconomyInfo economyInfo;
    [NonSerialized]
    public StructureInfo info;

    [NonSerialized]
    public int castleMultiplier;
    [NonSerialized]
    public int profitMultiplier;
    [NonSerialized]
    public BigInteger angelProfitMultiplier;
    [NonSerialized]
    public int permanentProfitMultiplier;
    [NonSerialized]
    public int upgradeHexMultiplier;

    [NonSerialized]
    public ReactiveProperty<BigInteger> reactStructureCount;
    [NonSerialized]
    public LongReactiveProperty reactLastLoopDate;
    [NonSerialized]
    public BoolReactiveProperty reactHasManager;
    [NonSerialized]
    public IntReactiveProperty reactUnlockLevel;
    [NonSerialized]
    public FloatReactiveProperty reactDurationMultiplier;

    [NonSerialized]
    public ReadOnlyReactiveProperty<float> reactDuration;

    [NonSerialized]
    public ReadOnlyReactiveProperty<bool> isLooping;
    [NonSerialized]
    public ReadOnlyReactiveProperty<long> currentLoopDuration;
    [NonSerialized]
    public ReadOnlyReactiveProperty<long> remainingLoopDuration;

    [NonSerialized]
    public ReadOnlyReactiveProperty<float> progressRatio;

    [NonSerialized]
    public ReactiveProperty<BigInteger> cost;
    [NonSerialized]
    public ReactiveProperty<BigInteger> profitPerLoop;
    [NonSerialized]
    public ReactiveProperty<BigInteger> profitPerHex;

    [NonSerialized]
    public ReadOnlyReactiveProperty<bool> canBuy;
    [NonSerialized]
    public ReadOnlyReactiveProperty<bool> canBuyManager;

    [NonSerialized]
    public FloatReactiveProperty upgradeProgress;

    /// <summary>
    /// Wires a deserialized structure to its config. Multipliers go back to their defaults and the
    /// unlock level is raised to match the saved count. Then the observables are built and profit
    /// and cost are computed.
    /// </summary>
    public void Load(EconomyInfo economyInfo, StructureInfo info, IObservable<long> reactInternalDate, IObservable<BigInteger> coins, IObservable<int> buyMultiplier)
    {
        this.economyInfo = economyInfo;
        this.info = info;
        castleMultiplier = 10;
        angelProfitMultiplier = 100;
        profitMultiplier = 1;
        permanentProfitMultiplier = 1;
        // Must precede ResetUpgradeHexMultiplier and InitializeObservables, which both read
        // unlockLevel.
        ResetUnlockLevel();
        ResetUpgradeHexMultiplier();
        InitializeObservables(reactInternalDate, coins, buyMultiplier);
        RecalculateProfitPerLoop();
        RecalculateCost();
    }

    /// <summary>
    /// Builds a fully wired structure with zero count and takes rank from info. Unlike Load it does
    /// not run ResetUnlockLevel, so unlockLevel stays 0.
    /// </summary>
    public Structure(EconomyInfo economyInfo, StructureInfo info, IObservable<long> reactInternalDate, IObservable<BigInteger> coins, IObservable<int> buyMultiplier)
    {
        this.economyInfo = economyInfo;
        this.info = info;
        this.rank = info.rank;
        this.structureCount = new BigInteger(0);
        this.hasManager = false;
        lastLoopDate = -1;
        unlockLevel = 0;
        castleMultiplier = 10;
        angelProfitMultiplier = 100;
        profitMultiplier = 1;
        permanentProfitMultiplier = 1;
        ResetUpgradeHexMultiplier();
        InitializeObservables(reactInternalDate, coins, buyMultiplier);
        RecalculateProfitPerLoop();
        RecalculateCost();
    }
    #endregion

    #region CONSTRUCTORS
    /// <summary>
    /// Restores only the saved fields from a backup; like the rank constructor, the instance needs
    /// Load before use.
    /// </summary>
    public Structure(StructureBackup backup)
    {
        rank = backup.rank;
        structureCount = backup.structureCount;
        hasManager = backup.hasManager;
        lastLoopDate = backup.lastLoopDate;
        unlockLevel = backup.unlockLevel;
    }
    #endregion

    #region PUBLIC_FUNCTIONS
    /// <summary>
    /// Returns every saved field and multiplier to its starting value, including the angel, castle
    /// and permanent multipliers, and pushes each change to the reactive properties. The duration
    /// multiplier is set to 1 instead of being derived from unlockMultipliers.
    /// </summary>
    public void Reset()
    {
        structureCount = new BigInteger(0);
        reactStructureCount.Value = structureCount;
        hasManager = false;
        reactHasManager.Value = false;
        lastLoopDate = -1;
        reactLastLoopDate.Value = -1;

        unlockLevel = 0;
        reactUnlockLevel.Value = unlockLevel;
        upgradeProgress.Value = GetUpgradeProgress();
        castleMultiplier = 10;
        angelProfitMultiplier = 100;
        profitMultiplier = 1;
        permanentProfitMultiplier = 1;
        reactDurationMultiplier.Value = 1f;
        ResetUpgradeHexMultiplier();

        RecalculateProfitPerLoop();
        RecalculateCost();
    }

    /// <summary>
    /// Copies count, manager and loop state from another structure, then rebuilds the unlock level
    /// from that count starting at 0. Example: thresholds [25, 50, 100] and a copied count of 60
    /// give level 2, so the duration multiplier becomes 1 / unlockMultipliers[2].
    /// </summary>
    public void Reset(Structure structure)
    {
        structureCount = structure.structureCount;
        hasManager = structure.hasManager;
        lastLoopDate = structure.lastLoopDate;
        unlockLevel = 0;
        ResetUnlockLevel();

        castleMultiplier = 10;
        profitMultiplier = 1;
        angelProfitMultiplier = 100;
        permanentProfitMultiplier = 1;
        ResetUpgradeHexMultiplier();
        reactStructureCount.Value = structureCount;
        reactLastLoopDate.Value = lastLoopDate;
        reactHasManager.Value = hasManager;
        reactUnlockLevel.Value = unlockLevel;
        reactDurationMultiplier.Value = 1f / economyInfo.unlockMultipliers[unlockLevel];
        RecalculateCost();
        RecalculateProfitPerLoop();
        upgradeProgress.Value = GetUpgradeProgress();
    }

    /// <summary>
    /// Snapshot of just the saved fields, the same set the backup constructor reads back.
    /// </summary>
    public StructureBackup CreateBackup()
    {
        return new StructureBackup
        {
            rank = rank,
            structureCount = structureCount,
            hasManager = hasManager,
            lastLoopDate = lastLoopDate,
            unlockLevel = unlockLevel
        };
    }

    /// <summary>
    /// Copies the saved fields into a new unwired instance that shares no reactive properties with
    /// this one and needs Load before use.
    /// </summary>
    public Structure DataClone()
    {
        return new Structure(rank)
        {
            rank = rank,
            structureCount = structureCount,
            hasManager = hasManager,
            lastLoopDate = lastLoopDate,
            unlockLevel = unlockLevel
        };
    }

    /// <summary>
    /// Seeds every reactive property from the current saved fields, so those fields and unlockLevel
    /// must be final before it runs.
    /// </summary>
    private void InitializeObservables(IObservable<long> reactInternalDate, IObservable<BigInteger> coins, IObservable<int> buyMultiplier)
    {
        reactStructureCount = new ReactiveProperty<BigInteger>(structureCount);
        reactLastLoopDate = new LongReactiveProperty(lastLoopDate);
        reactHasManager = new BoolReactiveProperty(hasManager);
        reactUnlockLevel = new IntReactiveProperty(unlockLevel);
        // The index is clamped to the last entry, so a level past the array end reuses the final
        // multiplier; a multiplier of 2 halves the loop duration.
        reactDurationMultiplier = new FloatReactiveProperty(1f / economyInfo.unlockMultipliers[Mathf.Min(unlockLevel, economyInfo.unlockMultipliers.Length - 1)]);

        // Loop length scaled by the unlock-level multiplier, e.g. loopDuration 4 with multiplier
        // 0.5 gives 2.
        reactDuration = reactDurationMultiplier.Select(m => info.loopDuration * m).ToReadOnlyReactiveProperty();

        isLooping = reactLastLoopDate.Select(r => r != -1).ToReadOnlyReactiveProperty();
        // Elapsed time since the loop started, recomputed on every clock tick. While idle,
        // lastLoopDate is -1 and the value has no meaning, which is why progressRatio checks
        // isLooping.
        currentLoopDuration = reactLastLoopDate.CombineLatest(reactInternalDate, (last, current) => current - last).ToReadOnlyReactiveProperty();
        // Duration is multiplied by 1000 to match the date units before elapsed time is
        // subtracted; e.g. a duration of 2 with 500 elapsed leaves 1500.
        remainingLoopDuration = currentLoopDuration.CombineLatest(reactDuration, (currD, totalD) => (long)(totalD * 1000f) - currD).ToReadOnlyReactiveProperty();

        // Yields 0 while idle, otherwise elapsed time over total time. Nothing clamps it, so it
        // passes 1 once elapsed time exceeds the duration.
        progressRatio = currentLoopDuration.CombineLatest(reactDuration, isLooping, (currD, totalD, looping) =>
        {
            if (looping)
            {
                return currD / (totalD * 1000f);
            }
            else
            {
                return 0f;
            }

        }).ToReadOnlyReactiveProperty();

        // Start at zero; RecalculateProfitPerLoop and RecalculateCost fill them right after this
        // method returns.
        cost = new ReactiveProperty<BigInteger>(new BigInteger(0));
        profitPerLoop = new ReactiveProperty<BigInteger>(new BigInteger(0));
        profitPerHex = new ReactiveProperty<BigInteger>(new BigInteger(0));

        // DistinctUntilChanged makes these emit only when affordability flips, not on every coin
        // change.
        canBuy = cost.CombineLatest(coins, (_cost, _coins) => _cost <= _coins).DistinctUntilChanged().ToReadOnlyReactiveProperty();
        canBuyManager = coins.Select(_coins => _coins >= info.managerCost).DistinctUntilChanged().ToReadOnlyReactiveProperty();

        upgradeProgress = new FloatReactiveProperty(GetUpgradeProgress());
    }

    /// <summary>
    /// Count changes go through UpdateUnlockMultiplier first, so the new level and hex multiplier
    /// are in place before profit and cost are recomputed.
    /// </summary>
    public void AddStructure(int count)
    {
        structureCount += count;
        reactStructureCount.Value = structureCount;

        UpdateUnlockMultiplier();
        RecalculateProfitPerLoop();
        RecalculateCost();
    }

    public void SetStructureCount(long count)
    {
        structureCount = new BigInteger(count);
        reactStructureCount.Value = structureCount;

        UpdateUnlockMultiplier();
        RecalculateProfitPerLoop();
        RecalculateCost();
    }

    /// <summary>
    /// Multiplies into the running value, so two calls with 3 leave 9; the other setters replace
    /// their multiplier outright.
    /// </summary>
    public void AddProfitMultiplier(int multiplier)
    {
        profitMultiplier *= multiplier;
        RecalculateProfitPerLoop();
    }

    public void SetAngelMultiplier(BigInteger multiplier)
    {
        angelProfitMultiplier = multiplier;
        RecalculateProfitPerLoop();
    }

    public void SetPermanentMultiplier(int multiplier)
    {
        permanentProfitMultiplier = multiplier;
        RecalculateProfitPerLoop();
    }

    public void SetCastleMultiplier(int multiplier)
    {
        castleMultiplier = multiplier;
        RecalculateProfitPerLoop();
    }
    #endregion

    #region PRIVATE_FUNCTIONS
    /// <summary>
    /// Profit is the product of count and all four multipliers, divided by 1000. With the defaults
    /// (1, 100, 1, 10) the product is 1000 × count, so the division leaves the count itself. The
    /// loop factor is yieldPerHex × loopDuration over hourPerHex hours in seconds, truncated:
    /// yieldPerHex 10, loopDuration 720 and hourPerHex 1 give 7200 / 3600 = 2. A factor that
    /// truncates to 0 is raised to 1, so short loops still pay.
    /// </summary>
    private void RecalculateProfitPerLoop()
    {
        BigInteger baseProfit = (structureCount) * profitMultiplier * angelProfitMultiplier * permanentProfitMultiplier * castleMultiplier;
        long multiplier = (long)(info.yieldPerHex * info.loopDuration / (economyInfo.hourPerHex * 3600d));
        if (multiplier == 0)
        {
            multiplier = 1;
        }

        // profitPerHex ignores the loop factor and instead scales by yieldPerHex and the
        // unlock-level hex multiplier.
        profitPerHex.Value = (baseProfit * (info.yieldPerHex * upgradeHexMultiplier)) / 1000;
        profitPerLoop.Value = (baseProfit * multiplier) / 1000;
    }

    private void RecalculateCost()
    {
        cost.Value = CalculateCost(info.initialCost, info.costMultiplier, structureCount);
    }

    /// <summary>
    /// Zeroes count, loop state, manager and unlock level, and resets profitMultiplier. Unlike
    /// Reset(), it leaves the angel, castle and permanent multipliers and upgradeHexMultiplier as
    /// they were.
    /// </summary>
    public void Prestige()
    {
        structureCount = new BigInteger(0);
        lastLoopDate = -1;
        hasManager = false;
        unlockLevel = 0;
        reactStructureCount.Value = structureCount;
        reactLastLoopDate.Value = -1;
        reactHasManager.Value = false;
        reactUnlockLevel.Value = unlockLevel;
        upgradeProgress.Value = GetUpgradeProgress();
        profitMultiplier = 1;
        reactDurationMultiplier.Value = 1f;
        RecalculateProfitPerLoop();
        RecalculateCost();
    }

    /// <summary>
    /// Only ever raises unlockLevel, climbing while the count meets the next threshold and stopping
    /// at unlockThresholds.Length; callers wanting a fresh result set it to 0 first. Example:
    /// thresholds [25, 50, 100] with count 60 from level 0 give 2.
    /// </summary>
    void ResetUnlockLevel()
    {
        while (unlockLevel < economyInfo.unlockThresholds.Length && structureCount >= economyInfo.unlockThresholds[unlockLevel])
        {
            unlockLevel++;
        }
    }

    void UpdateUnlockMultiplier()
    {
        int previousLevel = unlockLevel;
        ResetUnlockLevel();
        upgradeProgress.Value = GetUpgradeProgress();

        // unlockLevel can reach unlockThresholds.Length here and is not clamped, so
        // unlockMultipliers needs one more entry than unlockThresholds.
        reactDurationMultiplier.Value = 1f / economyInfo.unlockMultipliers[unlockLevel];
        ResetUpgradeHexMultiplier();
        RecalculateProfitPerLoop();

        // Publishes the level only when it moved.
        if (previousLevel != unlockLevel)
        {
            reactUnlockLevel.Value = unlockLevel;
        }
    }

    /// <summary>
    /// Level 0 uses 1; level k uses unlockMultipliers[k - 1], so level 2 uses unlockMultipliers[1].
    /// </summary>
    void ResetUpgradeHexMultiplier()
    {
        if (unlockLevel == 0)
        {
            upgradeHexMultiplier = 1;
        }
        else
        {
            upgradeHexMultiplier = economyInfo.unlockMultipliers[unlockLevel - 1];
        }
    }

    /// <summary>
    /// Fraction of the way from the last threshold reached to the next one. Thresholds [25, 50,
    /// 100] at level 2 with count 60 give (60 - 50) / (100 - 50) = 0.2. Returns 1 once every
    /// threshold is passed.
    /// </summary>
    float GetUpgradeProgress()
    {
        float s = float.Parse(structureCount.ToNumberString());

        if (unlockLevel == economyInfo.unlockThresholds.Length)
        {
            return 1f;
        }
        else if (unlockLevel == 0)
        {
            return s / economyInfo.unlockThresholds[0];
        }
        else
        {
            return (s - economyInfo.unlockThresholds[unlockLevel - 1]) / (economyInfo.unlockThresholds[unlockLevel] - economyInfo.unlockThresholds[unlockLevel - 1]);
        }
    }

    /// <summary>
    /// Cost is initialCost × multiplierCost^n, with n capped at one million. Below 50 it is a
    /// single double power truncated to long. From 50 up it multiplies in chunks of 60 while more
    /// than 120 remain, then applies the rest at once, truncating each factor to long. Example n =
    /// 200: chunks at 200 and 140 leave 80 for the final power.
    /// </summary>
    static BigInteger CalculateCost(long initialCost, float multiplierCost, BigInteger structureCount)
    {
        BigInteger cost = initialCost;

        long n;
        if (structureCount < 1000000L)
        {
            n = BigInteger.ToInt64(structureCount);
        }
        else
        {
            n = 1000000L;
        }

        if (n < 50)
        {
            cost = (long)(initialCost * System.Math.Pow(multiplierCost, n));
        }
        else
        {
            while (n > 0)
            {
                if (n > 120)
                {
                    cost *= (long)Mathf.Pow(multiplierCost, 60);
                    n -= 60;
                }
                else
                {
                    cost *= (long)Mathf.Pow(multiplierCost, n);
                    n = 0;
                }
            }
        }

        return cost;
    }
    #endregion
}
