/// <summary>
/// Kinds of currency: coin, science and premium.
/// </summary>
public enum CurrencyType
{
    COIN,
    SCIENCE,
    PREMIUM
}
