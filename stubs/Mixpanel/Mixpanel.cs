// Stand-in for the Mixpanel SDK (analytics service): nothing is sent; it keeps the alias it was given.
namespace mixpanel
{
    public static class Mixpanel
    {
        public static string alias { get; private set; }

        public static void Alias(string alias)
        {
            Mixpanel.alias = alias;
        }
    }
}
