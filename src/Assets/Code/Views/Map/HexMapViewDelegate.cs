/// <summary>
/// Receives hex and indicator taps, view-bound changes as longitude and latitude edges, drags, and
/// holds at grid positions.
/// </summary>
public interface HexMapViewDelegate
{
    void HandleHexTap(HexModel hexModel, HexView view);
    void HandleMapIndicatorTap(HexModel hexModel, HexView view);
    void HandleViewBoundsChange(double leftLon, double rightLon, double bottomLat, double topLat, bool empireOnly);
    void HandleDrag();
    void HandleHold(int x, int y);
    void HandleHoldEnd();
}
