/*
 * Managers implement Init, which reports readiness through onInit, and Update; DontDestroyOnLoad
 * keeps objects across scene loads.
 */
using System;
using UnityEngine;

public abstract class BaseManager : RAEObject
{
    public abstract void Init(Action onInit);

    public abstract void Update();

    protected void DontDestroyOnLoad(GameObject go)
    {
        UnityEngine.Object.DontDestroyOnLoad(go);
    }
}
