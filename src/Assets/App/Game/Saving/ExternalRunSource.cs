// Where an imported run comes from
public enum ExternalRunSource
{
    STRAVA
}
