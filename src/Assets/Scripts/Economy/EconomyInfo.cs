/*
 * Holds the economy configuration and Initialize validates and normalizes it. It logs bad data and
 * repairs some of it: it assigns ranks, makes era building ranks non-decreasing, computes coin
 * requirements and costs, indexes upgrades by id, and makes unlock thresholds strictly increasing
 * and multipliers non-zero. Its lookups by era id, rank or district depend on the ranks and
 * ordering that Initialize sets up, so it must run first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class EconomyInfo : ScriptableObject
{
    public int startCoins;
    public int angelPercentageBoost;
    public float hourPerHex;
    public int castleEra;
    public EraInfo[] eras;
    public StructureInfo[] structures;
    public UpgradeInfo[] upgrades;
    public Dictionary<string, UpgradeInfo> upgradeInfos;
    public int[] unlockThresholds;
    public int[] unlockMultipliers;

    public void Initialize()
    {
        // Duplicate ids are only logged and none are removed. GetEra and GetNextEra then match the
        // first era with that id.
        if (eras.Select(e => e.id).Distinct().Count() != eras.Select(e => e.id).Count())
        {
            Debug.LogError("[EconomyInfo] Two era share the same id, remove one");
        }

        if (eras.Length == 0)
        {
            Debug.LogError("[EconomyInfo] There needs to at least be one era");
        }

        int previousHighestBuildingRank = 0;

        for (int eraIndex = 0; eraIndex < eras.Length; ++eraIndex)
        {
            eras[eraIndex].rank = eraIndex;
            // Values are clamped to [0, BUILDING_MAX_RANK] and then raised to the previous era's
            // value. For example, 3, 1, 5 become 3, 3, 5.
            eras[eraIndex].highestBuildingRank = Mathf.Clamp(eras[eraIndex].highestBuildingRank, 0, Economy.BUILDING_MAX_RANK);

            if (eras[eraIndex].highestBuildingRank < previousHighestBuildingRank)
            {
                Debug.Log("[EconomyInfo] Era " + eras[eraIndex].name +
                                 " has less buildings than previous ones");
                eras[eraIndex].highestBuildingRank = previousHighestBuildingRank;
            }

            previousHighestBuildingRank = eras[eraIndex].highestBuildingRank;

            eras[eraIndex].CalculateCoinRequirement();
        }

        // Only too few structures is logged; extra entries pass.
        if (structures.Length < Economy.BUILDING_COUNT)
        {
            Debug.LogError("[EconomyInfo] There must be exactly " + Economy.BUILDING_COUNT + " districts");
        }

        for (int structureIndex = 0; structureIndex < structures.Length; ++structureIndex)
        {
            StructureInfo cityBuildingInfo = structures[structureIndex];

            if (cityBuildingInfo == null)
            {
                Debug.LogError("[EconomyInfo] An item in the structure list is null, remove it");
                continue;
            }

            // Rank is the array index, so a null entry still takes up a rank.
            cityBuildingInfo.rank = structureIndex;

            cityBuildingInfo.Initialize();
        }

        upgradeInfos = new Dictionary<string, UpgradeInfo>();
        for (int upgradeIndex = 0; upgradeIndex < upgrades.Length; ++upgradeIndex)
        {
            UpgradeInfo upgradeInfo = upgrades[upgradeIndex];

            if (upgradeInfo == null)
            {
                Debug.LogError("[EconomyInfo] An item in the upgrade list is null, remove it");
                continue;
            }

            // The upgrade is injected before the duplicate check, so a duplicate still gets its
            // cost and economy link, but only the first with that id goes into the dictionary.
            upgradeInfo._Inject(this);

            if (upgradeInfos.ContainsKey(upgradeInfo.id))
            {
                Debug.LogError("[EconomyInfo] Two items with the same id [" + upgradeInfo.id + "], remove one");
                continue;
            }

            upgradeInfos[upgradeInfo.id] = upgradeInfo;
        }

        if (unlockThresholds.Length + 1 != unlockMultipliers.Length)
        {
            Debug.LogError("[EconomyInfo] Expected unlockThresholds.Length + 1 == unlockMultipliers.Length");
        }

        // A repair carries forward, because the next comparison uses the updated value. For
        // example, [10, 5, 15] becomes [10, 20, 40], and [0, 0] becomes [0, 1] because of the +1
        // floor.
        for (int unlockThresholdIndex = 0; unlockThresholdIndex < unlockThresholds.Length - 1; ++unlockThresholdIndex)
        {
            if (unlockThresholds[unlockThresholdIndex] >= unlockThresholds[unlockThresholdIndex + 1])
            {
                Debug.LogError("[EconomyInfo] Unlock threshold needs to be strictly increasing");
                unlockThresholds[unlockThresholdIndex + 1] = Mathf.Max(2 * unlockThresholds[unlockThresholdIndex], unlockThresholds[unlockThresholdIndex] + 1);
            }
        }

        for (int unlockMultiplierIndex = 0; unlockMultiplierIndex < unlockMultipliers.Length; ++unlockMultiplierIndex)
        {
            if (unlockMultipliers[unlockMultiplierIndex] == 0)
            {
                Debug.LogError("[EconomyInfo] Unlock multipliers can't be equal to 0");
                unlockMultipliers[unlockMultiplierIndex] = 1;
            }
        }
    }

    /// <summary>
    /// Returns null both for an unknown id and for the last era.
    /// </summary>
    public EraInfo GetNextEra(string id)
    {
        int currentEraIndex = eras.ToList().FindIndex(era => era.id == id);

        if (currentEraIndex >= 0 && currentEraIndex < (eras.Length - 1)) return eras[currentEraIndex + 1];

        return null;
    }

    /// <summary>
    /// Unlike the id overload, this never returns null past the end: a rank at or beyond the last
    /// era gives the last era.
    /// </summary>
    public EraInfo GetNextEra(int rank)
    {
        if (rank < (eras.Length - 1)) return eras[rank + 1];
        return eras[eras.Length - 1];
    }

    public EraInfo GetEra(string id)
    {
        // List.Find returns null when no era has this id.
        return eras.ToList().Find(era => era.id == id);
    }

    /// <summary>
    /// Returns the first era in array order that reaches the district rank. Because Initialize
    /// makes these ranks non-decreasing, this is the earliest such era. Returns null if no era
    /// reaches it.
    /// </summary>
    public EraInfo GetEraUnlockedAt(int districtRank)
    {
        foreach (EraInfo era in eras)
        {
            if (era.highestBuildingRank >= districtRank)
            {
                return era;
            }
        }

        return null;
    }
}

[System.Serializable]
public class EraInfo
{
    public string id;
    public string name;
    public int highestBuildingRank;
    public Point _coinRequirement;
    [HideInInspector] public BigInteger coinRequirement;
    [HideInInspector] public int rank;

    /// <summary>
    /// Builds the number in decimal from x followed by y zeros. For example, x = 5 and y = 3 gives
    /// 5000; y of 0 or less adds no zeros.
    /// </summary>
    public void CalculateCoinRequirement()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(_coinRequirement.x);
        for (int i = 0; i < _coinRequirement.y; ++i)
        {
            builder.Append("0");
        }

        coinRequirement = new BigInteger(builder.ToString());
    }
}

[System.Serializable]
public class StructureInfo
{
    public string name;
    public string districtName;
    public string managerName;
    public string coinUpgradeName;
    public string scienceUpgradeName;
    public string gemUpgradeName;
    [HideInInspector] public int rank;
    public string workerName;
    public long initialCost;
    public float costMultiplier;
    public long yieldPerHex;
    public float loopDuration;
    public long managerCost;

    /// <summary>
    /// Only a trailing lowercase y changes. For example, "Quarry" gives "Quarries" and "Farm" gives
    /// "Farms"; null or empty is returned as is.
    /// </summary>
    public string pluralName
    {
        get
        {
            if (string.IsNullOrEmpty(name)) return name;

            if (name[name.Length - 1] == 'y') return name.Substring(0, name.Length - 1) + "ies";

            return name + "s";
        }
    }

    /// <summary>
    /// Fills empty labels with defaults; an empty district name takes the structure's name.
    /// </summary>
    public void Initialize()
    {
        if (string.IsNullOrEmpty(districtName))
        {
            districtName = this.name;
        }

        if (string.IsNullOrEmpty(managerName))
        {
            managerName = "steward";
        }

        if (string.IsNullOrEmpty(coinUpgradeName))
        {
            coinUpgradeName = "coin upgrade";
        }

        if (string.IsNullOrEmpty(scienceUpgradeName))
        {
            scienceUpgradeName = "science upgrade";
        }

        if (string.IsNullOrEmpty(gemUpgradeName))
        {
            gemUpgradeName = "gem upgrade";
        }
    }
}

[System.Serializable]
public class UpgradeInfo
{
    public string id;
    public string dependOnId;
    public string name;
    public UpgradeType type;
    public CurrencyType costType;
    public int rank;
    public Point _cost;
    public BigInteger cost;
    public float stat1;
    public float stat2;

    private EconomyInfo economyInfo;

    /// <summary>
    /// Must run before cost or description is used. It stores the owner for the structure lookup
    /// and expands _cost in the same way as the era coin requirement.
    /// </summary>
    public void _Inject(EconomyInfo economyInfo)
    {
        this.economyInfo = economyInfo;

        StringBuilder builder = new StringBuilder();
        builder.Append(_cost.x);
        for (int i = 0; i < _cost.y; ++i)
        {
            builder.Append("0");
        }

        cost = new BigInteger(builder.ToString());
    }

    public string description
    {
        get
        {
            switch (type)
            {
                case UpgradeType.PROFIT_MULTIPLIER:
                    // Matches the structure whose rank equals this upgrade's rank. First throws if
                    // none matches.
                    return "Increase profit x" + stat1 + " on your " +
                           economyInfo.structures.First(s => s.rank == rank).districtName;

                case UpgradeType.ALL_PROFIT_MULTIPLIER:
                    return "Increase all profit by x" + stat1;

                default:
                    return "Unknown";
            }
        }
    }
}
