using UnityEngine;

// Energy spent on a walk or run: the ACSM oxygen cost of moving on flat ground at the average speed
// (as METs), applied to the person's resting rate (Mifflin-St Jeor) over the duration.
public static class CalorieUtility
{
    const float RUNNING_SPEED = 100f; // metres per minute, below this it is walking

    public static float CaloriesBurned(int age, float heightM, float weightKg, bool male, int durationS, float distanceM)
    {
        // Zero or negative duration returns 0 rather than dividing by zero.
        if (durationS <= 0)
        {
            return 0f;
        }

        float speed = distanceM / (durationS / 60f); // metres per minute
        // Example: 3000 m in 1200 s is 150 m/min, so running. vo2 = 0.2 * 150 + 3.5 = 33.5, met
        // about 9.57.
        float vo2 = (speed < RUNNING_SPEED ? 0.1f : 0.2f) * speed + 3.5f; // ml/kg/min
        float met = vo2 / 3.5f;

        // Height converted to cm. Example: 70 kg, 1.75 m, age 30, male gives 1648.75 kcal/day.
        float restingKcalPerDay = 10f * weightKg + 6.25f * heightM * 100f - 5f * age + (male ? 5f : -161f);
        float hours = durationS / 3600f;
        // Continuing the example, 9.57 * 1648.75 / 24 * (1/3) is about 219 kcal. Clamped because
        // the resting rate can go negative for extreme inputs.
        return Mathf.Max(0f, met * restingKcalPerDay / 24f * hours);
    }
}
