using System;
using System.Collections.Generic;

/// <summary>A barbarian camp sitting on a hex until endDate; players' runs through it take off HP.</summary>
[Serializable]
public class BarbarianCampModel
{
    public int HP;
    // damage dealt so far, by player name
    public Dictionary<string, int> playerAttacks;
    // seconds
    public long startDate;
    /// <summary>
    /// In seconds, like startDate; the camp stays on its hex until this time.
    /// </summary>
    public long endDate;
}
