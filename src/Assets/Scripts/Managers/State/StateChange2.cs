/// <summary>
/// StateChange whose type is fixed by its constructor and returned unchanged.
/// </summary>
public class StateChange2 : StateChange
{
    private StateChangeType _type;

    public StateChange2(StateChangeType type)
    {
        _type = type;
    }

    public override StateChangeType type
    {
        get { return _type; }
    }
}
