/*
 * Measures the distance between two latitude/longitude points given in degrees. It offers either
 * the spherical haversine formula in kilometers or a cheaper flat approximation whose scale is
 * about a thousand times larger, and the compensated variant simply forwards to the flat one.
 */
using UnityEngine;

/// <summary>
/// Static utility class for the latitude and longitude calculations.
/// </summary>
public static class LatLonMath
{

    #region LatLon

    // Haversine formula, result in kilometers.
    public static float LatLonDistancePrecise(float lat1, float lon1, float lat2, float lon2)
    {
        float dLat = DegToRad(lat2 - lat1);
        float dLon = DegToRad(lon2 - lon1);

        // a is the haversine of the central angle; c turns it back into radians, and 6371 is the
        // mean Earth radius in kilometers.
        float a = Mathf.Sin(dLat / 2) * Mathf.Sin(dLat / 2) + Mathf.Cos(DegToRad(lat1)) * Mathf.Cos(DegToRad(lat2)) * Mathf.Sin(dLon / 2) * Mathf.Sin(dLon / 2);
        float c = 2 * Mathf.Atan2(Mathf.Sqrt(a), Mathf.Sqrt(1 - a));
        float distance = 6371 * c;

        return distance;
    }

    public static float DegToRad(float degree)
    {
        return degree * (Mathf.PI / 180);
    }

    public static float LatLonDistance(float lat1, float lon1, float lat2, float lon2)
    {
        float dlat = lat1 - lat2;
        // Longitude degrees shrink by the cosine of lat1 only, not the midpoint; a one-degree
        // latitude step gives 110000.25 here, versus about 111.2 from the precise method.
        float dlon = (lon1 - lon2) * Mathf.Cos(Mathf.PI * lat1 / 180);
        return 110000.25f * Mathf.Sqrt(dlat * dlat + dlon * dlon);
    }

    public static float CompensatedLatLonDistance(float lat1, float lon1, float lat2, float lon2)
    {
        return LatLonDistance(lat1, lon1, lat2, lon2);
    }

    #endregion
}
