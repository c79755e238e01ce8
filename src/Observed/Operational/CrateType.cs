public enum CrateType
{
    GEM
}
