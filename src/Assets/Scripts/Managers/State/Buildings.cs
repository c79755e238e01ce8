/*
 * Lists every (district, building) pair of an empire, names each one from the game design's
 * structure data, and decides from an Economy whether the empire should have it or cannot have it.
 * District 0 is the stronghold, with its own fixed building numbers. Every other district d stands
 * for economy structure rank d - 1, with five building slots. For those districts
 * EmpireShouldHaveBuilding and EmpireCantHaveBuilding both rest on EconomyHasBuilding, so they are
 * exact opposites; for the stronghold they differ.
 */
using System.Collections.Generic;
using System.Linq;

// Every building of an empire, its name, and whether the economy says the empire has it.
public static class Buildings
{
    /// <summary>
    /// Stronghold building numbers skip 2 (CASTLE 0, LIBRARY 1, SHOP 3), so they are listed here
    /// rather than counted.
    /// </summary>
    static readonly int[] STRONGHOLD_BUILDINGS = { StrongholdBuildings.CASTLE, StrongholdBuildings.LIBRARY, StrongholdBuildings.SHOP };
    const int DISTRICT_BUILDING_COUNT = 5;

    public static IEnumerable<Building> AllBuildings()
    {
        foreach (int building in STRONGHOLD_BUILDINGS)
        {
            yield return new Building(Districts.Stronghold, building);
        }
        // Districts run from 1 to Economy.BUILDING_COUNT inclusive because 0 is the stronghold, so
        // the sequence yields 3 + 5 × BUILDING_COUNT buildings in all.
        for (int district = 1; district <= Economy.BUILDING_COUNT; district++)
        {
            for (int building = 0; building < DISTRICT_BUILDING_COUNT; building++)
            {
                yield return new Building(district, building);
            }
        }
    }

    public static string GetDistrictName(int district)
    {
        if (district == Districts.Stronghold)
        {
            return "stronghold";
        }
        // District 1 reads structures[0]; a district past the end of the array throws.
        return GameDesign.design.economy.structures[district - 1].districtName;
    }

    public static string GetName(int district, int building)
    {
        if (district == Districts.Stronghold)
        {
            switch (building)
            {
                case StrongholdBuildings.CASTLE: return "castle";
                case StrongholdBuildings.LIBRARY: return "library";
                case StrongholdBuildings.SHOP: return "market";
            }
            // Any other stronghold number, such as 2, has no name and gives an empty string.
            return "";
        }

        StructureInfo structure = GameDesign.design.economy.structures[district - 1];
        switch (building)
        {
            case 0: return structure.name;
            case 1: return structure.managerName;
            case 2: return structure.coinUpgradeName;
            case 3: return structure.gemUpgradeName;
            case 4: return structure.scienceUpgradeName;
        }
        return "";
    }

    public static bool EmpireShouldHaveBuilding(Economy economy, int district, int building)
    {
        if (district == Districts.Stronghold)
        {
            switch (building)
            {
                case StrongholdBuildings.CASTLE: return true;
                // The library appears once the era rank is above 0, and the market once the rank-1
                // structure (district 2) has been built at least once.
                case StrongholdBuildings.LIBRARY: return economy.GetEraRank() > 0;
                case StrongholdBuildings.SHOP: return economy.GetStructure(1).structureCount > 0;
            }
            return false;
        }
        return EconomyHasBuilding(economy, district, building);
    }

    // Reads only saved data (structures, upgrades): it runs before the economy is loaded.
    public static bool EmpireCantHaveBuilding(Economy economy, int district, int building)
    {
        if (district == Districts.Stronghold)
        {
            // Stronghold buildings are never ruled out here, not even the library or market that
            // EmpireShouldHaveBuilding may deny.
            return false;
        }
        return !EconomyHasBuilding(economy, district, building);
    }

    static bool EconomyHasBuilding(Economy economy, int district, int building)
    {
        int rank = district - 1;
        Structure structure = economy.GetStructure(rank);
        switch (building)
        {
            case 0: return structure.structureCount > 0;
            case 1: return structure.hasManager;
            // Slots 2 to 4 count as present when economy.upgrades holds any upgrade of this rank
            // paid in coins, gems (PREMIUM) or science; for example district 3, building 4 looks
            // for a rank-2 science upgrade.
            case 2: return economy.upgrades.Any(u => u.rank == rank && u.costType == CurrencyType.COIN);
            case 3: return economy.upgrades.Any(u => u.rank == rank && u.costType == CurrencyType.PREMIUM);
            case 4: return economy.upgrades.Any(u => u.rank == rank && u.costType == CurrencyType.SCIENCE);
        }
        return false;
    }
}
