/// <summary>
/// Marker interface with no members; implementers share only the type.
/// </summary>
public interface IEconomyAIRunner
{
}
