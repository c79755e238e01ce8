// Smooths GPS points: a Kalman filter with one variance for lat and lon (in metres),
// growing with time by Q metres per second and shrinking with each measured point.
public class KalmanLatLong
{
    const float MIN_ACCURACY = 1f;

    float Q_metres_per_second;
    long timeStamp_milliseconds;
    double lat;
    double lng;
    float variance; // negative means not initialised

    public KalmanLatLong(float Q_metres_per_second)
    {
        this.Q_metres_per_second = Q_metres_per_second;
        variance = -1;
    }

    public double get_lat()
    {
        return lat;
    }

    public double get_lng()
    {
        return lng;
    }

    public void SetState(double lat, double lng, float accuracy, long timeStamp_milliseconds)
    {
        this.lat = lat;
        this.lng = lng;
        variance = accuracy * accuracy;
        this.timeStamp_milliseconds = timeStamp_milliseconds;
    }

    public void Process(double lat_measurement, double lng_measurement, float accuracy, long timeStamp_milliseconds)
    {
        if (accuracy < MIN_ACCURACY)
        {
            accuracy = MIN_ACCURACY;
        }

        if (variance < 0)
        {
            SetState(lat_measurement, lng_measurement, accuracy, timeStamp_milliseconds);
            return;
        }

        long timeInc_milliseconds = timeStamp_milliseconds - this.timeStamp_milliseconds;
        if (timeInc_milliseconds > 0)
        {
            // uncertainty grows while the runner moves unobserved
            variance += timeInc_milliseconds * Q_metres_per_second * Q_metres_per_second / 1000f;
            this.timeStamp_milliseconds = timeStamp_milliseconds;
        }

        float K = variance / (variance + accuracy * accuracy);
        lat += K * (lat_measurement - lat);
        lng += K * (lng_measurement - lng);
        variance = (1 - K) * variance;
    }
}
