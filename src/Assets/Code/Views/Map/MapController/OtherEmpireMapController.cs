using UnityEngine;

/// <summary>
/// Map mode for viewing another player's empire: it does nothing for taps, indicator taps and
/// holds, and keeps only the base behaviour.
/// </summary>
public class OtherEmpireMapController : HexMapController {
    public PlayerModel otherPlayer { get; private set;}
    public OtherEmpireMapController(PlayerModel player) {
        otherPlayer = player;
    }

    public override void OnStart() {
        base.OnStart();
    }

    public override void OnEnd() {
        base.OnEnd();
    }

    public override void HandleHexTap(HexModel hexModel, HexView view) {}
    
    public override void HandleMapIndicatorTap(HexModel hexModel, HexView view) {}

    public override void HandleHold(int x, int y) {}
    
    public override void HandleHoldEnd() {}
}
