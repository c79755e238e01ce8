// Stand-in for I2 Localization (I2.Loc): the shop views only import the namespace and call nothing in it.
namespace I2.Loc
{
    public static class LocalizationManager
    {
    }
}
