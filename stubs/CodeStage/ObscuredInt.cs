// Stand-in for CodeStage Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): src (LocationManager) only imports the namespace.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
    }
}
