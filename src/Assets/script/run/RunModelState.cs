/// <summary>
/// States of a run: not running, in progress, or finished.
/// </summary>
public enum RunModelState
{
    OFF,
    RUNNING,
    RUN_END
}
