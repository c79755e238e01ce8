using System;

// A crate to pick up during a run.
[Serializable]
public class CrateModel
{
    /// <summary>
    /// A new crate gets GEM, the first and only CrateType value.
    /// </summary>
    public CrateType type;
}
