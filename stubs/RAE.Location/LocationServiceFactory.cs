// Stand-in for the native background-location plug-in's factory (RAE.Location.LocationServiceFactory): one
// service for the app. Like a native plug-in's bridge, it keeps a GameObject whose Update has the service
// record each new fix the phone's location gets.
using UnityEngine;

namespace RAE.Location
{
    public static class LocationServiceFactory
    {
        static BgLocationService service;

        public static BgLocationService GetService()
        {
            if (service == null)
            {
                service = new BgLocationService();
                var go = new GameObject("BgLocationService");
                Object.DontDestroyOnLoad(go);
                go.AddComponent<BgLocationServiceBridge>().service = service;
            }
            return service;
        }
    }

    public class BgLocationServiceBridge : MonoBehaviour
    {
        internal BgLocationService service;

        void Update()
        {
            service.Record();
        }
    }
}
