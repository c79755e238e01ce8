/// <summary>
/// Gives an OSM tile view the map's current zoom level.
/// </summary>
public interface OSMTileViewDelegate
{
    int GetZoomLevel();
}
