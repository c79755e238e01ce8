using System;

/// <summary>
/// Watches the location service once the game runs, and signals (once) when the GPS goes off.
/// </summary>
public class LocationTester
{
    public static bool signaledLocationIsOff;

    private Action onNoLocation;
    private LocationManager locationManager;

    public LocationTester(Action onNoLocation, LocationManager locationManager)
    {
        this.onNoLocation = onNoLocation;
        this.locationManager = locationManager;
    }

    public void Update()
    {
        if (signaledLocationIsOff || !locationManager.isStable)
        {
            return;
        }

        if (!locationManager.isLocationEnabled)
        {
            signaledLocationIsOff = true;
            onNoLocation();
        }
    }
}
