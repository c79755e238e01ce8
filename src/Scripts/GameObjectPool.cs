/*
 * Keeps reusable instances of one prefab. Get pops the most recently freed object or instantiates
 * a new one, then activates it. Free deactivates the object and pushes it back for reuse. The
 * generic pool parents idle objects under a holder that survives scene loads and hands back
 * component X. The plain pool returns the GameObject itself and leaves its parent unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool<X> where X : MonoBehaviour
{
    public delegate GameObject Factory();

    private GameObject pool;
    private GameObject prefab;

    private Stack<GameObject> elements;

    public GameObjectPool(string name, GameObject prefab, int preFillCount)
    {
        pool = new GameObject(name);
        // DontDestroyOnLoad keeps the holder, and any idle objects parented to it, alive across
        // scene loads.
        GameObject.DontDestroyOnLoad(pool);
        elements = new Stack<GameObject>();

        this.prefab = prefab;

        for (int i = 0; i < preFillCount; ++i)
        {
            elements.Push(Create());
        }
    }

    public X Get()
    {
        GameObject obj;
        if (elements.Count == 0)
        {
            obj = Create();
        } else
        {
            obj = elements.Pop();
        }

        obj.SetActive(true);
        // Gives null if the prefab carries no X component.
        return obj.GetComponent<X>();
    }

    public void Free(GameObject obj)
    {
        obj.SetActive(false);
        // Reparenting moves a freed object out of whatever scene or UI parent it had and under the
        // holder.
        obj.transform.SetParent(pool.transform);
        elements.Push(obj);
    }

    public void Free(X view)
    {
        Free(view.gameObject);
    }

    private GameObject Create()
    {
        GameObject obj = GameObject.Instantiate(prefab);
        obj.transform.SetParent(pool.transform);
        obj.SetActive(false);
        return obj;
    }
}

public class GameObjectPool
{
    public delegate GameObject Factory();

    private GameObject prefab;

    private Stack<GameObject> elements;

    public GameObjectPool(GameObject prefab, int preFillCount)
    {
        elements = new Stack<GameObject>();

        this.prefab = prefab;

        for (int i = 0; i < preFillCount; ++i)
        {
            elements.Push(Create());
        }
    }

    public GameObject Get()
    {
        GameObject obj;
        if (elements.Count == 0)
        {
            obj = Create();
        }
        else
        {
            obj = elements.Pop();
        }

        obj.SetActive(true);
        return obj;
    }

    public void Free(GameObject obj)
    {
        obj.SetActive(false);
        // Unlike the generic pool, this pool leaves freed objects under their current parent.
        elements.Push(obj);
    }

    private GameObject Create()
    {
        GameObject obj = GameObject.Instantiate(prefab);
        obj.SetActive(false);
        return obj;
    }
}
