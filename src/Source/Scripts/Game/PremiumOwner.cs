// Whoever holds the gems the economy may spend (the world state).
public interface PremiumOwner
{
    int GetPremium();
    bool ConsumePremium(int premium);
}
