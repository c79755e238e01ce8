// A kind of building: district 0 is the stronghold (0 castle, 1 library, 3 market); district rank+1
// belongs to structure rank (0 main building, 1 manager, 2 coin, 3 gem and 4 science upgrade).
public class Building
{
    public int district;
    public int building;

    public Building(int district, int building)
    {
        this.district = district;
        this.building = building;
    }

    /// <summary>
    /// x and y alias district and building, so a building can be listed and cast like a grid point.
    /// </summary>
    public int x { get { return district; } }
    public int y { get { return building; } }

    /// <summary>
    /// The Point carries district and building, not map coordinates.
    /// </summary>
    public static explicit operator Point(Building b)
    {
        return new Point(b.district, b.building);
    }
}
