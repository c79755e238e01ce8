/// <summary>
/// Kinds of crate found on runs; GEM is the only kind.
/// </summary>
public enum CrateType
{
    GEM
}
