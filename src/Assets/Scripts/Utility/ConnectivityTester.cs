/*
 * Publishes network reachability in a shared reactive flag, initially true: Start launches a
 * coroutine on the main manager that runs a connection test every 15 seconds and sets the flag
 * from the test's success or failure callback.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using PRISAREN.API;

public class ConnectivityTester {

    public static BoolReactiveProperty connectivity = new BoolReactiveProperty(true);

    public static void Start()
    {
        if (connectivity == null)
        {
            connectivity = new BoolReactiveProperty(true);
        }
        MainManager.instance.StartCoroutine(PeriodicTestConnectivity());
    }

    private static void TestConnectivity()
    {
        Connection.Test(MainManager.instance,
            () => connectivity.Value = true,
            () => connectivity.Value = false);
    }

    private static IEnumerator PeriodicTestConnectivity()
    {
        while (true)
        {
            TestConnectivity();
            yield return new WaitForSeconds(15f);
        }
    }
}
