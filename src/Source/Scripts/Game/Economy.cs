/*
 * Runs an idle-economy simulation: it holds coin, lifetime coin, angels, an era, a list of owned
 * upgrade ids and one Structure per building rank, and advances them over elapsed time. Serialized
 * private fields carry the saved state, and each one is mirrored into a NonSerialized reactive
 * property so observers see changes. A new game goes through the first constructor. A restored
 * game uses the backup constructor or deserialization, then Load, which rebuilds the reactive
 * wrappers, wires each Structure to the shared observables and reapplies upgrade and multiplier
 * effects. Simulate turns elapsed time into completed building loops and coin, while prestige
 * resets a run and advances the era.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using System.Linq;

[Serializable]
public class Economy
{
    /// <summary>
    /// Eras at or past this rank switch the era progress bar to an exponential ease-out curve.
    /// </summary>
    public const int LARGE_NUMBER_ERA = 4;
    /// <summary>
    /// Each coin rank multiplies the base coin value by ten to this power; see GetBaseCoinValue.
    /// </summary>
    public const int COIN_MAGNITUDE_PER_RANK = 6;
    /// <summary>
    /// The threshold for the next coin rank adds this many zeros beyond the rank's own magnitude;
    /// see GetThresholdToNextCoin.
    /// </summary>
    public const int COIN_THRESHOLD_MAGNITUDE_PER_RANK = 14;
    /// <summary>
    /// Validate pads or trims the structure array to this length, and ResetCastleMultiplier loops
    /// over exactly this many entries.
    /// </summary>
    public const int BUILDING_COUNT = 13;
    public const int BUILDING_MAX_RANK = 12;

    /// <summary>
    /// Caller-supplied date of the last simulation. SimulateUpToCurrent measures elapsed time from
    /// here.
    /// </summary>
    [SerializeField] private long _lastUpdateDate;
    /// <summary>
    /// Accumulated simulated time, which only Simulate advances. Structure loop dates are measured
    /// against this clock, not the caller's dates.
    /// </summary>
    [SerializeField] private long _internalDate;
    [SerializeField] private BigInteger _angels;
    [SerializeField] private BigInteger _coin;
    [SerializeField] private Structure[] _structures;
    [SerializeField] private List<string> _upgradeIds;
    [SerializeField] private BigInteger _lifetimeCoin;
    /// <summary>
    /// Snapshot of coin taken by SignalClose, used by CoinSinceLastSession to report what was
    /// earned while away.
    /// </summary>
    [SerializeField] private BigInteger _savedCoin;
    [SerializeField] private string _eraId;
    [SerializeField] private int _permanentMultiplier;
    [SerializeField] private int castleCount;
    /// <summary>
    /// Index of the current coin magnitude. Each rank raises the threshold held in
    /// newCoinThreshold.
    /// </summary>
    [SerializeField] private int _coinRank;

    [NonSerialized] public PremiumOwner premiumOwner;
    [NonSerialized] public EconomyInfo economyInfo;

    /// <summary>
    /// Reactive copies of the serialized fields. They are rebuilt by InitializeObservables, so
    /// subscriptions made before Load or the constructor finishes point at discarded instances.
    /// </summary>
    [NonSerialized] public ReactiveProperty<EraInfo> era;
    [NonSerialized] public ReactiveCollection<UpgradeInfo> upgrades;
    [NonSerialized] public ReactiveCollection<UpgradeInfo> upgradesAvailable;
    [NonSerialized] public LongReactiveProperty internalDate;
    [NonSerialized] public ReactiveProperty<BigInteger> reactCoin;
    [NonSerialized] public ReactiveProperty<BigInteger> reactLifetimeCoin;
    [NonSerialized] public ReactiveProperty<BigInteger> extraAngels;
    [NonSerialized] public ReactiveProperty<BigInteger> reactAngels;
    [NonSerialized] public IntReactiveProperty buyMultiplier;
    [NonSerialized] public ReadOnlyReactiveProperty<BigInteger> profitPerHex;
    [NonSerialized] public ReactiveProperty<int> reactCastleCount;
    [NonSerialized] public ReactiveProperty<int> reactCoinRank;
    /// <summary>
    /// Coin value that, once exceeded during Simulate, advances _coinRank by one.
    /// </summary>
    [NonSerialized] public BigInteger newCoinThreshold;
    [NonSerialized] public ReactiveProperty<int> reactPermanentMultiplier;

    /// <summary>
    /// Shared zero used as the starting sum in Simulate and EstimateEarning. It is reassigned by
    /// every constructor and Load call.
    /// </summary>
    static BigInteger zero;
    /// <summary>
    /// MULTIPLIER and CAP shape the square-root curve in ExtraAngels.
    /// </summary>
    private const long MULTIPLIER = 150;
    private const long CAP = 1_000_000_000;

    /// <summary>
    /// Builds a fresh economy. The reactive properties are created before the structures because
    /// each Structure receives internalDate, reactCoin and buyMultiplier. InitializeYield comes
    /// after the array is filled, since it combines every structure's profitPerHex. The upgrade
    /// collections must exist before the Reset* calls, because ResetAvailableUpgrades fills
    /// upgradesAvailable.
    /// </summary>
    public Economy(long creationDate, EconomyInfo economyInfo, PremiumOwner premiumOwner)
    {
        this.premiumOwner = premiumOwner;
        zero = new BigInteger(0);
        this.economyInfo = economyInfo;

        _lastUpdateDate = creationDate;
        _internalDate = 0;
        _angels = new BigInteger(0);
        _coin = new BigInteger(economyInfo.startCoins);
        _savedCoin = new BigInteger(0);
        _lifetimeCoin = new BigInteger(0);
        era = new ReactiveProperty<EraInfo>(economyInfo.eras[0]);
        _eraId = era.Value.id;
        ArtDesign.SetCacheEra(0);
        _permanentMultiplier = 1;
        castleCount = 0;
        _coinRank = 0;
        newCoinThreshold = GetThresholdToNextCoin(_coinRank);
        InitializeObservables();

        _structures = new Structure[economyInfo.structures.Length];

        for (int i = 0; i < _structures.Length; i++)
        {
            _structures[i] = new Structure(economyInfo, economyInfo.structures[i], internalDate, reactCoin, buyMultiplier);
        }

        // Needs at least one structure, because the yield chain starts from index 0.
        InitializeYield();

        _upgradeIds = new List<string>();
        upgrades = new ReactiveCollection<UpgradeInfo>();
        upgradesAvailable = new ReactiveCollection<UpgradeInfo>();

        ResetCastleMultiplier();
        ResetAngelMultiplier();
        ResetPermanentMultiplier();
        ResetAvailableUpgrades();
    }

    /// <summary>
    /// Copies only the serialized data. No reactive properties, era object or economyInfo are set
    /// up here, so Load has to run before the instance is used.
    /// </summary>
    public Economy(EconomyBackup backup)
    {
        _lastUpdateDate = backup.lastUpdateDate;
        _internalDate = backup.internalDate;
        _angels = backup.angels;
        _coin = backup.coin;

        _structures = backup.structures.Select(s => new Structure(s)).ToArray();
        _upgradeIds = backup.upgradeIds;
        _lifetimeCoin = backup.lifetimeCoin;
        _savedCoin = backup.savedCoin;

        _eraId = backup.eraId;
        _permanentMultiplier = backup.permanentMultiplier;
        castleCount = backup.castleCount;

        _coinRank = backup.coinRank;
    }

    /// <summary>
    /// Reattaches static game data to saved state. The order matters: observables are made first so
    /// structures can bind to them, then the yield is combined, then owned upgrades are resolved
    /// and applied before the multiplier resets.
    /// </summary>
    public void Load(EconomyInfo economyInfo, PremiumOwner premiumOwner)
    {
        this.premiumOwner = premiumOwner;
        zero = new BigInteger(0);
        newCoinThreshold = GetThresholdToNextCoin(_coinRank);
        this.economyInfo = economyInfo;

        // A save with no era id falls back to the first era.
        if (string.IsNullOrEmpty(_eraId))
        {
            era = new ReactiveProperty<EraInfo>(economyInfo.eras[0]);
            _eraId = era.Value.id;
            ArtDesign.SetCacheEra(0);
        }
        else
        {
            era = new ReactiveProperty<EraInfo>(economyInfo.GetEra(_eraId));
            ArtDesign.SetCacheEra(era.Value.rank);
        }

        InitializeObservables();

        for (int i = 0; i < _structures.Length; i++)
        {
            // Structures are matched to their info by rank rather than by array position, so a
            // reordered array still binds correctly. A rank with no info is logged and left
            // unbound.
            StructureInfo structureInfo = economyInfo.structures.FirstOrDefault(s => s.rank == _structures[i].rank);

            if (structureInfo != null)
            {
                _structures[i].Load(economyInfo, structureInfo, internalDate, reactCoin, buyMultiplier);
            }
            else
            {
                Debug.LogError("Missing structure info");
            }
        }

        InitializeYield();

        upgrades = new ReactiveCollection<UpgradeInfo>();
        upgradesAvailable = new ReactiveCollection<UpgradeInfo>();
        var toRemove = new List<string>();

        // Ids that no longer resolve to an UpgradeInfo are collected and then removed after the
        // loop, because _upgradeIds cannot be changed while it is being enumerated.
        foreach (string id in _upgradeIds)
        {
            UpgradeInfo info;
            economyInfo.upgradeInfos.TryGetValue(id, out info);

            if (info != null)
            {
                upgrades.Add(info);
            }
            else
            {
                toRemove.Add(id);
            }
        }

        foreach (string id in toRemove)
        {
            _upgradeIds.Remove(id);
        }

        ApplyUpgrades(upgrades);
        ResetCastleMultiplier();
        ResetAngelMultiplier();
        ResetPermanentMultiplier();
        ResetAvailableUpgrades();
    }

    /// <summary>
    /// Starts the current instance over as a new game while keeping its reactive objects, so
    /// existing subscribers receive the reset values instead of losing their subscriptions.
    /// </summary>
    public void Reset(long creationDate)
    {
        _lastUpdateDate = creationDate;
        _internalDate = 0;

        _angels = new BigInteger(0);
        _coin = new BigInteger(economyInfo.startCoins);
        _lifetimeCoin = new BigInteger(0);
        for (int i = 0; i < _structures.Length; i++)
        {
            _structures[i].Reset();
        }

        _coinRank = 0;
        reactCoinRank.Value = _coinRank;
        newCoinThreshold = GetThresholdToNextCoin(_coinRank);

        _upgradeIds.Clear();
        _savedCoin = new BigInteger(0);
        era.Value = economyInfo.eras[0];
        _eraId = era.Value.id;
        ArtDesign.SetCacheEra(0);
        _permanentMultiplier = 1;
        reactPermanentMultiplier.Value = _permanentMultiplier;
        upgrades.Clear();

        internalDate.Value = _internalDate;
        reactCoin.Value = _coin;
        reactLifetimeCoin.Value = _lifetimeCoin;
        extraAngels.Value = new BigInteger(0);
        reactAngels.Value = new BigInteger(0);
        buyMultiplier.Value = 1;
        ResetAvailableUpgrades();
        castleCount = 0;
        reactCastleCount.Value = castleCount;
    }

    /// <summary>
    /// Overwrites this economy's state with another instance's state, then pushes every value
    /// through the existing reactive properties. _upgradeIds is assigned by reference, so both
    /// instances then hold the same list. Structures are paired by rank for ranks 0 up to the
    /// shorter array's length minus one.
    /// </summary>
    public void Reset(Economy economy)
    {
        _lastUpdateDate = economy._lastUpdateDate;
        _internalDate = economy._internalDate;
        _angels = economy._angels;
        _coin = economy._coin;

        _upgradeIds = economy._upgradeIds;
        _lifetimeCoin = economy._lifetimeCoin;
        _savedCoin = economy._savedCoin;

        _eraId = economy._eraId;
        _permanentMultiplier = economy._permanentMultiplier;
        castleCount = economy.castleCount;
        _coinRank = economy._coinRank;

        for (int i = 0, n = Mathf.Min(_structures.Length, economy._structures.Length); i < n; i++)
        {
            var _prevStructure = economy._structures.FirstOrDefault(s => { return s.rank == i; });
            var _structure = _structures.FirstOrDefault(s => { return s.rank == i; });
            _structure.Reset(_prevStructure);
        }

        era.Value = economyInfo.GetEra(_eraId);
        ArtDesign.SetCacheEra(era.Value.rank);

        upgrades.Clear();
        // Rebuilds the owned upgrade objects from the copied ids before ResetAvailableUpgrades,
        // which depends on _upgradeIds.
        _upgradeIds.ForEach(id => upgrades.Add(economyInfo.upgradeInfos[id]));

        ResetAvailableUpgrades();

        internalDate.Value = _internalDate;
        reactCoin.Value = _coin;
        reactLifetimeCoin.Value = _lifetimeCoin;
        reactAngels.Value = _angels;
        extraAngels.Value = ExtraAngels(_lifetimeCoin);
        reactCastleCount.Value = castleCount;
        reactCoinRank.Value = _coinRank;
        newCoinThreshold = GetThresholdToNextCoin(_coinRank);
        reactPermanentMultiplier.Value = _permanentMultiplier;

        // Upgrades are reapplied after the structures take the other instance's data, then the
        // castle, angel and permanent multipliers are pushed again.
        ApplyUpgrades(upgrades);
        ResetCastleMultiplier();
        ResetAngelMultiplier();
        ResetPermanentMultiplier();
    }

    /// <summary>
    /// The structures are backed up one by one, but upgradeIds is passed as the same list instance,
    /// not a copy.
    /// </summary>
    public EconomyBackup CreateBackup()
    {
        return new EconomyBackup
        {
            lastUpdateDate = _lastUpdateDate,
            internalDate = _internalDate,
            angels = _angels,
            coin = _coin,

            structures = _structures.Select(s => s.CreateBackup()).ToArray(),
            upgradeIds = _upgradeIds,
            lifetimeCoin = _lifetimeCoin,
            savedCoin = _savedCoin,
            eraId = _eraId,
            permanentMultiplier = _permanentMultiplier,
            castleCount = castleCount,
            coinRank = _coinRank
        };
    }

    /// <summary>
    /// Repairs loaded data. Negative currencies are clamped to zero, an unknown era falls back to
    /// the first era, a zero permanent multiplier becomes 1, and the structure array is forced to
    /// BUILDING_COUNT entries sorted by rank. Reactive properties are updated only when they
    /// already exist, because this can run before InitializeObservables.
    /// </summary>
    public void Validate()
    {
        if (_angels.IsNegative)
        {
            _angels = 0;
            if (reactAngels != null)
                reactAngels.Value = _angels;
        }

        if (_coin.IsNegative)
        {
            _coin = 0;
            if (reactCoin != null)
                reactCoin.Value = 0;
        }

        if (_savedCoin.IsNegative)
        {
            _savedCoin = 0;
        }

        if (_lifetimeCoin.IsNegative)
        {
            _lifetimeCoin = 0;
            if (reactLifetimeCoin != null)
                reactLifetimeCoin.Value = _lifetimeCoin;
        }

        if (economyInfo.GetEra(_eraId) == null)
        {
            _eraId = economyInfo.eras[0].id;
            if (era != null)
                era.Value = economyInfo.GetEra(_eraId);
        }

        if (_permanentMultiplier == 0)
        {
            _permanentMultiplier = 1;
            if (reactPermanentMultiplier != null)
                reactPermanentMultiplier.Value = 1;
        }

        EraInfo currentEra = economyInfo.GetEra(_eraId);
        // Existing entries are copied with DataClone and missing ranks are filled with new
        // Structure(i). Example: a save with 11 structures keeps clones of ranks 0 to 10 and gains
        // fresh ranks 11 and 12.
        if (_structures.Length != BUILDING_COUNT)
        {
            Structure[] _safeStructuresArray = new Structure[BUILDING_COUNT];
            for (int i = 0; i < BUILDING_COUNT; i++)
            {
                if (i < _structures.Length)
                    _safeStructuresArray[i] = _structures[i].DataClone();
                else
                    _safeStructuresArray[i] = new Structure(i);
            }

            _structures = _safeStructuresArray;
        }

        // Builds upgrades from the ids so the cleanup below can look up each upgrade's rank and
        // cost type.
        _InitializeUpgrade();
        _structures = _structures.OrderBy(s => s.rank).ToArray();

        for (int i = 0; i < BUILDING_COUNT; i++)
        {
            var _structure = _structures[i];
            if (_structure == null)
            {
                _structures[i] = new Structure(i);
            }

            // Buildings above the current era's highest rank lose their count and their premium
            // upgrades. The zero count then also triggers the block below, which removes the
            // manager and the non-premium upgrades.
            if (_structure.rank > currentEra.highestBuildingRank)
            {
                if (_structure.reactStructureCount != null)
                    _structure.SetStructureCount(0);
                else
                    _structure.structureCount = 0;

                var upgradesToRemove = upgrades.Where(u => u.rank == i && u.costType == CurrencyType.PREMIUM).Select(u => u.id);
                foreach (string idToRemove in upgradesToRemove)
                {
                    _upgradeIds.Remove(idToRemove);
                }
            }

            if (_structure.structureCount == 0)
            {
                if (_structure.hasManager)
                {
                    _structure.hasManager = false;
                    if (_structure.reactHasManager != null)
                        _structures[i].reactHasManager.Value = false;
                }

                var upgradesToRemove2 = upgrades.Where(u => u.rank == i && u.costType != CurrencyType.PREMIUM).Select(u => u.id);
                foreach (string idToRemove in upgradesToRemove2)
                {
                    _upgradeIds.Remove(idToRemove);
                }
            }
        }

        // upgrades is left null here; Load assigns a fresh collection.
        upgrades = null;
    }

    /// <summary>
    /// Wraps the current field values in new reactive properties. extraAngels is derived from
    /// lifetime coin rather than stored, and buyMultiplier always restarts at 1.
    /// </summary>
    void InitializeObservables()
    {
        reactCoin = new ReactiveProperty<BigInteger>(_coin);
        reactLifetimeCoin = new ReactiveProperty<BigInteger>(_lifetimeCoin);
        internalDate = new LongReactiveProperty(_internalDate);
        extraAngels = new ReactiveProperty<BigInteger>(ExtraAngels(_lifetimeCoin));
        reactAngels = new ReactiveProperty<BigInteger>(_angels);
        buyMultiplier = new IntReactiveProperty(1);
        reactCastleCount = new IntReactiveProperty(castleCount);
        reactCoinRank = new ReactiveProperty<int>(_coinRank);
        reactPermanentMultiplier = new ReactiveProperty<int>(_permanentMultiplier);
    }

    /// <summary>
    /// Folds all structures' profitPerHex streams into a running sum with CombineLatest. The result
    /// emits only after every structure has produced a value, and then on every change after that.
    /// </summary>
    void InitializeYield()
    {
        IObservable<BigInteger> yield = _structures[0].profitPerHex;
        for (int i = 1; i < _structures.Length; i++)
        {
            yield = yield.CombineLatest(_structures[i].profitPerHex, (p1, p2) => { return p1 + p2; });
        }
        profitPerHex = yield.ToReadOnlyReactiveProperty();
    }

    public void SignalClose()
    {
        // Marks the coin level at close so CoinSinceLastSession can take the difference later.
        _savedCoin = _coin;
    }

    /// <summary>
    /// Brings the simulation up to currentDate and returns the coin gained since SignalClose.
    /// Example: saved 500, coin 800 after simulating, returns 300. When nothing was saved, meaning
    /// _savedCoin is zero, it returns 0.
    /// </summary>
    public BigInteger CoinSinceLastSession(long currentDate)
    {
        SimulateUpToCurrent(currentDate);
        if (_coin == null)
        {
            _coin = 0;
            return 0;
        }
        if (_savedCoin == null)
        {
            _savedCoin = 0;
            return 0;
        }
        if (_savedCoin == 0)
            return 0;
        else
            return _coin - _savedCoin;
    }

    /// <summary>
    /// A currentDate earlier than the last update gives a non-positive duration, so Simulate does
    /// nothing, but _lastUpdateDate still moves to currentDate.
    /// </summary>
    public void SimulateUpToCurrent(long currentDate)
    {
        long duration = currentDate - _lastUpdateDate;
        _lastUpdateDate = currentDate;
        Simulate(duration);
    }

    /// <summary>
    /// Advances internal time by duration and credits the coin from every loop completed in that
    /// span. Elapsed time is divided by 1000 and compared against each structure's reactDuration.
    /// </summary>
    public void Simulate(long duration)
    {
        if (duration <= 0)
        {
            return;
        }

        long newInternalDate = _internalDate + duration;
        BigInteger coinGenerated = zero;
        for (int i = 0; i < _structures.Length; i++)
        {
            Structure structure = _structures[i];
            // A lastLoopDate of -1 marks a building whose loop is not running.
            if (structure.lastLoopDate != -1)
            {
                float timeElapsed = (newInternalDate - structure.lastLoopDate) / 1000f;
                
                // A loop date ahead of the new internal date is pulled back. A managed building
                // restarts from now; an unmanaged one goes idle.
                if (timeElapsed < 0)
                {
                    if (structure.hasManager)
                        structure.lastLoopDate = newInternalDate;
                    else
                        structure.lastLoopDate = -1;

                    structure.reactLastLoopDate.Value = structure.lastLoopDate;

                    Debug.LogWarning("[Economy] lastLoopDate for " + i + " is in the future..");
                }
                else
                {
                    long loopCount;
                    // A manager runs loops back to back, so every full duration counts. Without
                    // one, at most one loop completes and the building then stops.
                    if (structure.hasManager)
                        loopCount = (long)(timeElapsed / structure.reactDuration.Value);
                    else
                        loopCount = timeElapsed >= structure.reactDuration.Value ? 1 : 0;

                    coinGenerated += loopCount * structure.profitPerLoop.Value;

                    if (loopCount >= 1)
                    {
                        // Advances by whole loops only, keeping the leftover partial loop.
                        // Example: lastLoopDate 0, duration 3 s, newInternalDate 10500 gives 10.5
                        // s elapsed, 3 loops, and a new lastLoopDate of 9000.
                        if (structure.hasManager)
                            structure.lastLoopDate = Math.Min(structure.lastLoopDate + (long)(1000 * loopCount * structure.reactDuration.Value), newInternalDate);
                        else
                            structure.lastLoopDate = -1;

                        structure.reactLastLoopDate.Value = structure.lastLoopDate;
                    }
                }
            }
            else
            {
                // A managed building that was idle starts its loop at the new internal date.
                if (structure.hasManager)
                    structure.lastLoopDate = newInternalDate;
            }
        }

        BigInteger beforeCoin = _coin;
        _coin += coinGenerated;

        _lifetimeCoin += coinGenerated;
        reactLifetimeCoin.Value = _lifetimeCoin;

        // reactCoin and extraAngels are only pushed when coin actually changed, while lifetime
        // coin is pushed every call.
        if (_coin != beforeCoin)
        {
            reactCoin.Value = _coin;
            extraAngels.Value = ExtraAngels(_lifetimeCoin);
        }

        _internalDate = newInternalDate;
        internalDate.Value = _internalDate;

        // The rank rises by at most one per call, even when coin is past several thresholds.
        if (_coin > newCoinThreshold)
        {
            SetCoinRank(_coinRank + 1);
        }
    }

    /// <summary>
    /// Works out the same loop count and coin as Simulate for duration, but changes no state. It
    /// has no future-date handling and never advances loop dates.
    /// </summary>
    public BigInteger EstimateEarning(long duration)
    {
        if (duration <= 0)
        {
            return 0;
        }

        long newInternalDate = _internalDate + duration;
        BigInteger coinGenerated = zero;
        for (int i = 0; i < _structures.Length; i++)
        {
            Structure structure = _structures[i];
            if (structure.lastLoopDate != -1)
            {
                float timeElapsed = (newInternalDate - structure.lastLoopDate) / 1000f;

                long loopCount;
                if (structure.hasManager)
                    loopCount = (int)(timeElapsed / structure.reactDuration.Value);
                else
                    loopCount = timeElapsed >= structure.reactDuration.Value ? 1 : 0;

                coinGenerated += loopCount * structure.profitPerLoop.Value;
            }
        }

        return coinGenerated;
    }

    public bool CanBuildRank0()
    {
        // Compares coin against the current cost of the rank-0 structure, looked up by array
        // index.
        return _coin >= _structures[0].cost.Value;
    }

    public bool CanBeImproved(int rank)
    {
        Structure structure = _structures[rank];
        // Improving needs at least one existing building of that rank as well as enough coin.
        return structure.structureCount > 0 && _coin >= structure.cost.Value;
    }

    public IObservable<bool> CanBeImprovedObservable(int rank)
    {
        // Unlike CanBeImproved, this only compares coin with cost and ignores the building count.
        return reactCoin.CombineLatest(
            _structures[rank].cost,
            (BigInteger coin, BigInteger cost) => coin >= cost
        );
    }

    public bool CanBuyManager(int rank)
    {
        Structure structure = _structures[rank];
        // A manager can be bought once per building and costs the fixed managerCost from its info.
        return !structure.hasManager && _coin >= structure.info.managerCost;
    }

    public bool CanBuyUpgrade(string id)
    {
        UpgradeInfo upgrade;
        economyInfo.upgradeInfos.TryGetValue(id, out upgrade);

        if (upgrade != null)
            return CanBuyUpgrade(upgrade);

        return false;
    }

    /// <summary>
    /// Returns false for an upgrade that is already owned. Otherwise it checks the balance of the
    /// upgrade's currency: SCIENCE is paid from angels, and PREMIUM needs a premiumOwner. A cost
    /// type outside these three cases is treated as affordable.
    /// </summary>
    public bool CanBuyUpgrade(UpgradeInfo upgrade)
    {
        if (_upgradeIds.Contains(upgrade.id))
        {
            return false;
        }

        switch (upgrade.costType)
        {
            case CurrencyType.COIN:
                if (_coin < upgrade.cost)
                {
                    return false;
                }
                break;
            case CurrencyType.SCIENCE:
                if (_angels < upgrade.cost)
                {
                    return false;
                }
                break;
            case CurrencyType.PREMIUM:
                if (premiumOwner == null || premiumOwner.GetPremium() < upgrade.cost)
                {
                    return false;
                }
                break;
        }

        return true;
    }

    public BigInteger GetCoinRequirementToPrestige()
    {
        return CoinRequirementToPrestige(era.Value.rank);
    }

    public bool CanPrestige()
    {
        // Prestige is gated on lifetime coin, not current coin, measured against the next era's
        // requirement.
        return _lifetimeCoin >= CoinRequirementToPrestige(era.Value.rank);
    }

    public EraInfo GetEra()
    {
        return era.Value;
    }

    public int GetEraRank()
    {
        return era.Value.rank;
    }

    public bool IsFinalEra()
    {
		// The final era is the last entry in economyInfo.eras, matched by rank.
		return era.Value.rank == economyInfo.eras.Length - 1;
    }

    public BigInteger GetCoin()
    {
        return _coin;
    }

    public BigInteger GetLifetimeCoin()
    {
        return _lifetimeCoin;
    }

    public Structure GetStructure(int rank)
    {
        return _structures.First(s => s.rank == rank);
    }

    public IEnumerable<Structure> GetStructures()
    {
        return _structures;
    }

    public long GetLastUpdateDate()
    {
        return _lastUpdateDate;
    }

    public long GetInternalDate()
    {
        return _internalDate;
    }

    public BigInteger GetCoinsCollectedDuringRun(int hexCount)
    {
        // Uses the combined profit per hex at the moment of the call, multiplied by hexCount.
        return hexCount * profitPerHex.Value;
    }

    public bool CanCaptureCastle()
    {
        return GetEraRank() >= economyInfo.castleEra;
    }

    public int GetPermanentMultiplier()
    {
        return _permanentMultiplier;
    }

    public bool AreAllDistrictBuilt()
    {
        // Checks ranks 0 through the era's highest building rank by array index and requires at
        // least one building of each.
        for (int i = 0; i <= era.Value.highestBuildingRank; i++)
        {
            if (_structures[i].structureCount.IsZero) return false;
        }
        return true;
    }

    public bool CanPurchaseADistrict()
    {
        foreach (Structure structure in _structures)
        {
            if (structure.rank > era.Value.highestBuildingRank)
                continue;

            // True as soon as any unlocked building with a zero count is affordable.
            if (structure.structureCount.IsZero && structure.cost.Value <= _coin)
                return true;
        }

        return false;
    }

    public void AddCoins(long coin)
    {
        AddCoins(new BigInteger(coin));
    }

    /// <summary>
    /// Zero and negative amounts are ignored. Added coin also counts toward lifetime coin, which
    /// drives extraAngels and prestige eligibility.
    /// </summary>
    public void AddCoins(BigInteger coin)
    {
        if (coin > 0)
        {
            _coin += coin;
            _lifetimeCoin += coin;
            reactLifetimeCoin.Value = _lifetimeCoin;
            reactCoin.Value = _coin;
            extraAngels.Value = ExtraAngels(_lifetimeCoin);
        }
    }

    public void AddAngels(BigInteger science)
    {
        // The amount is not checked for sign, and the angel multiplier is pushed to every
        // structure afterward.
        _angels += science;
        reactAngels.Value = _angels;
        ResetAngelMultiplier();
    }

    public void RemoveAllCoins()
    {
        // Only current coin is cleared; lifetime coin and extraAngels keep their values.
        _coin = new BigInteger(0);
        reactCoin.Value = new BigInteger(0);
    }

    public bool BuyUpgrade(string id)
    {
        UpgradeInfo upgrade;
        economyInfo.upgradeInfos.TryGetValue(id, out upgrade);

        if (upgrade != null)
            return BuyUpgrade(upgrade);

        return false;
    }

    /// <summary>
    /// The affordability check runs first, so each deduction below is covered by the matching
    /// branch in CanBuyUpgrade.
    /// </summary>
    public bool BuyUpgrade(UpgradeInfo upgrade)
    {
        if (!CanBuyUpgrade(upgrade))
        {
            return false;
        }

        switch (upgrade.costType)
        {
            case CurrencyType.COIN:
                _coin -= upgrade.cost;
                reactCoin.Value = _coin;
                break;
            case CurrencyType.SCIENCE:
                _angels -= upgrade.cost;
                reactAngels.Value = _angels;
                break;
            case CurrencyType.PREMIUM:
                // Premium is consumed through upgrade._cost.x rather than upgrade.cost.
                premiumOwner.ConsumePremium(upgrade._cost.x);
                break;
        }

        AddUpgrade(upgrade);
		Analytics.Track("Upgrade", new Dictionary<string, object> { { "Building", upgrade.name }, { "Upgrades", upgrades.Count } });

        return true;
    }

    /// <summary>
    /// Ignores an upgrade that is already owned. Otherwise it moves the upgrade from available to
    /// owned, makes available every unowned upgrade whose dependOnId names it, and applies its
    /// profit effect.
    /// </summary>
    public void AddUpgrade(UpgradeInfo upgrade)
    {
        if (_upgradeIds.Contains(upgrade.id))
            return;

        _upgradeIds.Add(upgrade.id);
        upgrades.Add(upgrade);
        upgradesAvailable.Remove(upgrade);

        foreach (UpgradeInfo ui in economyInfo.upgradeInfos.Values)
        {
            if (!_upgradeIds.Contains(ui.id) && ui.dependOnId == upgrade.id)
            {
                upgradesAvailable.Add(ui);
            }
        }

        ApplyUpgrade(upgrade);
    }

    public bool BuyManager(int rank)
    {
        // The structure is located by rank, while CanBuyManager indexes the array, so the two
        // agree only while the array is sorted by rank.
        Structure structure = _structures.First(s => s.rank == rank);

        if (!CanBuyManager(rank))
        {
            return false;
        }

        structure.hasManager = true;
        structure.reactHasManager.Value = true;
        _coin -= structure.info.managerCost;
        reactCoin.Value = _coin;
        // Starting an idle loop at the current internal time lets Simulate begin automated cycles
        // from the moment of purchase.
        if (structure.lastLoopDate == -1)
        {
            structure.lastLoopDate = _internalDate;
            structure.reactLastLoopDate.Value = _internalDate;
        }

		Analytics.Track("Upgrade", new Dictionary<string, object> { { "Building", structure.info.name + " Automator" }, { "Upgrades", upgrades.Count } });

        return true;
    }

    /// <summary>
    /// Ranks above the era's highest building rank cannot be built. multiplier is fixed at 1 here,
    /// so each call adds one building at its current cost, whatever buyMultiplier holds.
    /// </summary>
    public bool BuyStructure(int rank, bool useMultiplier = true)
    {
        if (rank > era.Value.highestBuildingRank)
        {
            return false;
        }

        Structure structure = _structures.First(s => s.rank == rank);

        int multiplier = 1;
        BigInteger cost = structure.cost.Value;

        if (cost > _coin)
        {
            return false;
        }

        _coin -= cost;
        reactCoin.Value = _coin;

        structure.AddStructure(multiplier);

        for (int i = 0; i < multiplier; i++)
        {
			Analytics.Track("Build", new Dictionary<string, object> { { "Building", structure.info.name } });
        }

        return true;
    }

    /// <summary>
    /// Adds buildings for free, with no coin check, subject to the same era rank limit.
    /// </summary>
    public void AddStructure(int rank, int count)
    {
        if (rank > era.Value.highestBuildingRank)
        {
            return;
        }

        Structure structure = _structures.First(s => s.rank == rank);
        structure.AddStructure(count);
    }

    /// <summary>
    /// Cycles 1, 10, 100, then back to 1. Any other value is left unchanged.
    /// </summary>
    public void IncreaseMultiplier()
    {
        switch (buyMultiplier.Value)
        {
            case 1:
                buyMultiplier.Value = 10;
                break;

            case 10:
                buyMultiplier.Value = 100;
                break;

            case 100:
                buyMultiplier.Value = 1;
                break;
        }
    }

    /// <summary>
    /// Re-derives the prestige requirement each time the era changes.
    /// </summary>
    IObservable<BigInteger> PrestigeCoinRequirementObservable()
    {
        return this.era.Select(era => CoinRequirementToPrestige(era.rank));
    }

    public IObservable<bool> CanPrestigeObservable()
    {
        return this.reactLifetimeCoin.CombineLatest(
            PrestigeCoinRequirementObservable(),
            (BigInteger current, BigInteger required) => current >= required
        );
    }

    /// <summary>
    /// Emits lifetime coin as a fraction of the prestige requirement using whole-percent integer
    /// division. Example: 50 of 200 gives part 25 and a result of 0.25. A zero requirement counts
    /// as 100%. If part is too large for ToInt64 the catch returns 1.
    /// </summary>
    public IObservable<float> EraProgressObservable()
    {
        return this.reactLifetimeCoin.CombineLatest(
            PrestigeCoinRequirementObservable(),
            (BigInteger extra, BigInteger required) =>
            {
                BigInteger part = required.IsZero ? 100 : 100 * extra / required;
                try
                {
                    float ratioPercentage = BigInteger.ToInt64(part) / 100f;

                    if (GetEraRank() >= LARGE_NUMBER_ERA)
                    {
                        // From LARGE_NUMBER_ERA onward, progress is shown on an exponential
                        // ease-out curve.
                        ratioPercentage = Easing.Exponential.Out(ratioPercentage);
                    }

                    return ratioPercentage;
                }
                catch
                {
                    return 1f;
                }
            }
        );
    }

    public IObservable<BigInteger> GetScienceBonusObservable()
    {
        // Subtracts the 100 baseline so the bonus reads as an added percentage. Example: 5 angels
        // with a boost of 2 gives 110 - 100 = 10.
        return this.reactAngels.Select(a => CalculateAngelMultiplier(a, economyInfo) - 100);
    }

    public void Prestige()
    {
        if (!CanPrestige())
        {
            return;
        }

        _Prestige();
    }

    /// <summary>
    /// Skips the lifetime-coin requirement that Prestige checks.
    /// </summary>
    public void Force_Prestige()
    {
        _Prestige();
    }

    /// <summary>
    /// Resets the run: coin returns to startCoins, while lifetime coin, extraAngels and the coin
    /// rank return to zero, and every structure is prestiged. Angels themselves are not changed
    /// here.
    /// </summary>
    void _Prestige()
    {
		Analytics.Track("Prestige");
        ResetAngelMultiplier();

        _lifetimeCoin = new BigInteger(0);
        reactLifetimeCoin.Value = _lifetimeCoin;
        extraAngels.Value = new BigInteger(0);
        _coin = new BigInteger(economyInfo.startCoins);
        reactCoin.Value = _coin;
        _coinRank = 0;
        reactCoinRank.Value = _coinRank;
        newCoinThreshold = GetThresholdToNextCoin(_coinRank);

        for (int i = 0; i < _structures.Length; i++)
        {
            _structures[i].Prestige();
        }

        // Only premium upgrades survive prestige. They go back through AddUpgrade so their profit
        // multipliers are applied to the freshly prestiged structures.
        List<UpgradeInfo> toKeep = upgrades.Where(u => u.costType == CurrencyType.PREMIUM).ToList();
        _upgradeIds.Clear();
        upgrades.Clear();
        foreach (UpgradeInfo upgrade in toKeep)
        {
            AddUpgrade(upgrade);
        }
        ResetAvailableUpgrades();

        // In the last era there is no next era, so the era is left unchanged.
        EraInfo newEra = economyInfo.GetNextEra(_eraId);
        if (newEra != null)
        {
            _eraId = newEra.id;
            era.Value = newEra;
            ArtDesign.SetCacheEra(era.Value.rank);
        }
    }

    /// <summary>
    /// The first addition replaces the default of 1 instead of adding to it. Example: 1 then +3
    /// gives 3, and then +2 gives 5.
    /// </summary>
    public void AddPermanentMultiplier(int multiplier)
    {
        if (_permanentMultiplier == 1)
        {
            _permanentMultiplier = multiplier;
        }
        else
        {
            _permanentMultiplier += multiplier;
        }

        reactPermanentMultiplier.Value = _permanentMultiplier;

        ResetPermanentMultiplier();
    }

    public void ClaimAngels()
    {
        // Banks the pending extraAngels into angels. extraAngels itself is left unchanged.
        _angels += extraAngels.Value;
        reactAngels.Value = _angels;

        ResetAngelMultiplier();
    }

    public void ChangeCastleCount(int castleCount)
    {
        this.castleCount = castleCount;
        reactCastleCount.Value = castleCount;
        ResetCastleMultiplier();
    }

    /// <summary>
    /// An upgrade is available when it is not owned and either has no dependency or its dependency
    /// is owned.
    /// </summary>
    void ResetAvailableUpgrades()
    {
        upgradesAvailable.Clear();

        foreach (UpgradeInfo ui in economyInfo.upgradeInfos.Values)
        {
            if (!_upgradeIds.Contains(ui.id))
            {
                if (string.IsNullOrEmpty(ui.dependOnId) || _upgradeIds.Contains(ui.dependOnId))
                    upgradesAvailable.Add(ui);
            }
        }
    }

    void ResetAngelMultiplier()
    {
        BigInteger multiplier = CalculateAngelMultiplier(_angels, economyInfo);
        for (int i = 0; i < _structures.Length; i++)
        {
            _structures[i].SetAngelMultiplier(multiplier);
        }
    }

    void ResetPermanentMultiplier()
    {
        for (int i = 0; i < _structures.Length; i++)
        {
            _structures[i].SetPermanentMultiplier(_permanentMultiplier);
        }
    }

    void ResetCastleMultiplier()
    {
        int multiplier = CalculateCastleMultiplier(castleCount);

        for (int i = 0; i < Economy.BUILDING_COUNT; i++)
        {
            _structures[i].SetCastleMultiplier(multiplier);
        }
    }

    void ApplyUpgrades(IEnumerable<UpgradeInfo> ups)
    {
        foreach (UpgradeInfo upgrade in ups)
        {
            ApplyUpgrade(upgrade);
        }
    }

    void ApplyUpgrade(UpgradeInfo upgrade)
    {
        switch (upgrade.type)
        {
            case UpgradeType.PROFIT_MULTIPLIER:
                // PROFIT_MULTIPLIER indexes _structures by upgrade.rank, which relies on the array
                // being in rank order. Upgrade types other than these two change nothing here.
                _structures[upgrade.rank].AddProfitMultiplier((int)upgrade.stat1);
                break;
            case UpgradeType.ALL_PROFIT_MULTIPLIER:
                for (int i = 0; i < _structures.Length; i++)
                {
                    _structures[i].AddProfitMultiplier((int)upgrade.stat1);
                }
                break;
        }
    }

    /// <summary>
    /// Ids with no matching UpgradeInfo are dropped from the rebuilt collection, but they stay in
    /// _upgradeIds.
    /// </summary>
    public void _InitializeUpgrade()
    {
        upgrades = new ReactiveCollection<UpgradeInfo>(_upgradeIds.Select(id =>
        {
            UpgradeInfo upgrade;
            economyInfo.upgradeInfos.TryGetValue(id, out upgrade);
            return upgrade;
        }).Where(upgrade => upgrade != null));
    }

    public void SetCoinRank(int rank)
    {
        _coinRank = rank;
        reactCoinRank.Value = _coinRank;

        newCoinThreshold = GetThresholdToNextCoin(_coinRank);
    }

    /// <summary>
    /// Pending angels grow with the square root of lifetime coin, scaled by MULTIPLIER. Example:
    /// 4e9 lifetime coin gives 150 * sqrt(4) = 300. The loop moves factors of 1e16 into a
    /// BigInteger so the leftover double fits in a long. Example: 3e20 becomes 1e16 * 30000. A
    /// result of zero is reported as 1.
    /// </summary>
    private static BigInteger ExtraAngels(BigInteger lifetimeEarning)
    {
        // Goes through the string form from ToNumberString because the value is converted to a
        // double for the square root.
        double d = double.Parse(lifetimeEarning.ToNumberString());
        double dbl = MULTIPLIER * Math.Sqrt(d / CAP);

        BigInteger bigInt = new BigInteger(1);
        for (; dbl > 10000000000000000; dbl /= 10000000000000000)
            bigInt *= 10000000000000000;

        bigInt *= (long)dbl;

        return bigInt.IsZero ? 1 : bigInt;
    }

    private BigInteger CoinRequirementToPrestige(int currentEra)
    {
        // The requirement is read from the next era's coinRequirement.
        var threshold = economyInfo.GetNextEra(currentEra).coinRequirement;

        // lets A/B test the initial coins required to prestige
        if (currentEra == 0) {
            // Example: a requirement of 1000 with a fetched value of 80 gives 800.
            threshold = threshold * ABTest.Fetch(ABTest.FIRST_ERA_COINS_REQUIRED).GetInt() / 100;
        }
        return threshold;
    }

    public static int CalculateCastleMultiplier(int castleCount)
    {
        // Example: no castles gives 10, and two castles give 30.
        return (1 + castleCount) * 10;
    }

    public static BigInteger CalculateAngelMultiplier(BigInteger angels, EconomyInfo economyInfo)
    {
        // A baseline of 100 plus the per-angel boost times the angel count. Example: 5 angels with
        // a boost of 2 gives 110.
        return 100 + angels * economyInfo.angelPercentageBoost;
    }

    /// <summary>
    /// Builds 10 to the power coinRank * COIN_MAGNITUDE_PER_RANK as a decimal string. Example: rank
    /// 2 gives 1 followed by 12 zeros.
    /// </summary>
    public static BigInteger GetBaseCoinValue(int coinRank)
    {
        string prefix = "1";
        for (int i = 0; i < coinRank * COIN_MAGNITUDE_PER_RANK; i++)
            prefix += "0";

        return new BigInteger(prefix);
    }

    /// <summary>
    /// Example: rank 0 gives 10^14 and rank 1 gives 10^20. Each threshold sits
    /// COIN_THRESHOLD_MAGNITUDE_PER_RANK magnitudes above that rank's base coin value.
    /// </summary>
    public static BigInteger GetThresholdToNextCoin(int coinRank)
    {
        string prefix = "1";
        for (int i = 0; i < coinRank * COIN_MAGNITUDE_PER_RANK + COIN_THRESHOLD_MAGNITUDE_PER_RANK; i++)
            prefix += "0";

        return new BigInteger(prefix);
    }
}
