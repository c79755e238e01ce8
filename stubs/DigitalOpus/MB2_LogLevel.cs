// Stand-in for Mesh Baker (DigitalOpus.MB.Core): src (MobileLocationDelegate) only imports the namespace.
namespace DigitalOpus.MB.Core
{
    public enum MB2_LogLevel
    {
        none
    }
}
