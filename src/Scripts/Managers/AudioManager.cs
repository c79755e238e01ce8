/*
 * A manager with no work: Init calls back at once and Update does nothing.
 */
using System;

public class AudioManager : BaseManager
{
    public AudioManager()
    {
    }

    public override void Init(Action onInit)
    {
        onInit();
    }

    public override void Update()
    {
    }
}
