/*
 * Map controller whose hex tap, indicator tap, hold and hold-end overrides have empty bodies, so
 * those inputs do nothing.
 */
using UnityEngine;

public class DefaultMapController : HexMapController {
    public DefaultMapController() { }

    public override void HandleHexTap(HexModel hexModel, HexView view) {}

    public override void HandleMapIndicatorTap(HexModel hexModel, HexView view) {}

    public override void HandleHold(int x, int y) {}

    public override void HandleHoldEnd() {}
}
