using System;

// A hex owned by a player: control points and the building on it (district -1 = none).
[Serializable]
public class PlayerHexModel
{
    public int x;
    public int y;
    public string ownerId;
    public int CP;
    public int district;
    public int building;
    public bool isRuin;
    public BigInteger storedScience;

    public int key { get { return HexModel.Key(x, y); } }

    public bool HasBuilding()
    {
        // District -1 means no building; district 0, the Stronghold, counts as one.
        return district >= 0;
    }

    // the stronghold's own buildings (settlement, library, market) rather than a district of workers
    public bool IsGovernment()
    {
        return district == Districts.Stronghold;
    }

    public bool IsSettlement()
    {
        // CASTLE is 0, and so is the building value of a hex with none, so the district check is
        // needed.
        return district == Districts.Stronghold && building == StrongholdBuildings.CASTLE;
    }

    public bool HasStoredScience()
    {
        return storedScience != null && storedScience > 0;
    }
}
