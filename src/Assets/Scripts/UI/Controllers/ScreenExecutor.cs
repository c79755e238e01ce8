/// <summary>
/// Implemented by whatever runs a given Screen or cancels it.
/// </summary>
public interface ScreenExecutor
{
    void ExecuteScreen(Screen screen);
    void CancelScreen(Screen screen);
}
