using System;

public class FacebookManager : BaseManager
{
    public FacebookManager()
    {
    }

    // no Facebook sign-in: the player is never signed in through it
    public override void Init(Action onInit)
    {
        // Calls back at once, so startup never waits on it.
        onInit();
    }

    public override void Update()
    {
    }
}
