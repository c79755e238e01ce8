/// <summary>
/// Rewards share an abstract base that pairs a display string with an Execute action on a
/// WorldState, and each subclass hands its stored numbers to the economy, the current player's
/// premium balance, or both. The time-based rewards turn a count of days into milliseconds before
/// calling Simulate, so one day is 24 × 3600 × 1000 = 86,400,000 ms.
/// </summary>
public class ClaimAngelReward : Reward
{
    public override string description
    {
        get
        {
            return "Claim your science points without moving on to the next era";
        }
    }

    public override void Execute(WorldState state)
    {
        state.economy.ClaimAngels();
    }
}

public class PermanentMultiplierReward : Reward
{
    public int multiplier        { get; private set; }

    public PermanentMultiplierReward(int multiplier)
    {
        this.multiplier = multiplier;
    }

    public override string description
    {
        get
        {
            return "Permanently boost your profit x" + multiplier;
        }
    }

    public override void Execute(WorldState state)
    {
        state.economy.AddPermanentMultiplier(multiplier);
    }
}

public class PremiumAndMultiplierReward : Reward
{
    public int multiplier        { get; private set; }
    public int gems { get; private set; }
    /// <summary>
    /// Public and mutable, with a default of 1; it sets how many days Execute simulates after
    /// granting the multiplier and gems.
    /// </summary>
    public int days = 1;
    public PremiumAndMultiplierReward(int gems, int multiplier)
    {
        this.multiplier = multiplier;
        this.gems = gems;
    }

    public override string description
    {
        get
        {
            return "Permanently boost your earnings by x" + multiplier + " and get " + gems + " gems";
        }
    }

    public override void Execute(WorldState state)
    {
        // The permanent multiplier and gems are applied before the simulated time runs.
        state.economy.AddPermanentMultiplier(multiplier);
        state.AddPremiumToCurrentPlayer(gems);
        // The long literals keep the product in 64-bit math; an int product would overflow past
        // about 24 days.
        state.economy.Simulate(days * 24L * 3600L * 1000L);
    }
}
public class PremiumReward : Reward
{
    public int quantity        { get; private set; }

    public PremiumReward(int quantity)
    {
        this.quantity = quantity;
    }

    public override string description
    {
        get
        {
            return quantity + " GEMS";
        }
    }

    public override void Execute(WorldState state)
    {
        state.AddPremiumToCurrentPlayer(quantity);
    }
}

/// <summary>
/// Subclasses supply the text shown for a reward and the effect Execute applies to the given
/// WorldState.
/// </summary>
public abstract class Reward
{
    public abstract string description { get; }

    public abstract void Execute(WorldState state);
}

public class TimewarpReward : Reward
{
    public int multiplier        { get; private set; }

    public TimewarpReward(int multiplier)
    {
        this.multiplier = multiplier;
    }

    public override string description
    {
        get
        {
            // A multiplier of 1 gets the singular wording, while 3 gives "Earn 3 days worth of
            // profit".
            return multiplier == 1 ? "Earn a days worth of profit" : "Earn "+ multiplier + " days worth of profit";
        }
    }

    public override void Execute(WorldState state)
    {
        // The multiplier counts days, so a value of 2 simulates 172,800,000 ms.
        state.economy.Simulate(multiplier * 24L * 3600L * 1000L);
    }
}
