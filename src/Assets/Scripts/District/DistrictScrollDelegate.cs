/// <summary>
/// Receives district scroll clicks: a district by rank, or the extra building.
/// </summary>
public interface DistrictScrollDelegate {
    void HandleDistrictClick(int rank);
    void HandleExtraBuildingClick();
}
