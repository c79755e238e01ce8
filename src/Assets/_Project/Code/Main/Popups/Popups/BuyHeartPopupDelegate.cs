/// <summary>
/// Gives the buy-heart popup the gem balance, a heart's gem price and remaining cooldown.
/// </summary>
public interface BuyHeartPopupDelegate {
    int GetGem();
    int GetHeartGemCost();
    long GetRemainingHeartCooldown();
}
