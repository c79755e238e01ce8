using UnityEngine.Networking;

namespace PRISAREN.API
{
    // Builds a fresh request each time it is called, so a request can be sent again (e.g. after a session refresh).
    public delegate UnityWebRequest CreateRequest();
}
