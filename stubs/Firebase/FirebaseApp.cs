// Stand-in for Firebase's FirebaseApp: there is no Google Play services here, so the dependency check answers "not available".
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            // Always unavailable here, whereas Firebase checks the device.
            return Task.FromResult(DependencyStatus.UnavailableOther);
        }
    }
}
