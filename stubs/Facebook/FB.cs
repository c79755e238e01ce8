// Stand-in for the Facebook SDK (Facebook.Unity): src only imports the namespace; the sign-in service stands as "not signed in".
namespace Facebook.Unity
{
    public static class FB
    {
    }
}
