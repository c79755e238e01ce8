/*
 * Abstract state base: subclasses must implement Initialize and Update, while the cache and reset
 * hooks default to doing nothing.
 */
using System;
using UniRx;

public abstract class State : PRISARENObject
{
    protected State()
    {
    }

    public abstract void Update();
    public abstract void Initialize();

    public virtual void SaveToCache()
    {
    }

    public virtual void LoadFromCache()
    {
    }

    public virtual void Reset()
    {
    }

    public virtual void HandleLogin(Action success, Action failure)
    {
        // The default login calls success at once and never invokes failure.
        success();
    }
}
