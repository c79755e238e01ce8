// Stand-in for outside libraries that src/ only names in `using` lines and never calls (Foundation.Math/Foundation.Tasks,
// Serverless, MapboxSpy). A namespace exists in an assembly only through a type, so each gets one internal marker.
namespace Foundation.Math
{
    internal static class NamespaceMarker { }
}

namespace Foundation.Tasks
{
    internal static class NamespaceMarker { }
}

namespace Serverless
{
    internal static class NamespaceMarker { }
}

namespace MapboxSpy
{
    internal static class NamespaceMarker { }
}
