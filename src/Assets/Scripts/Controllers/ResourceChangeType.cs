// How the header shows a new resource amount: animated toward it, or set at once.
public enum ResourceChangeType
{
	/// <summary>
	/// In the header this also triggers the coin bump.
	/// </summary>
	ANIMATE,
	SET
}
