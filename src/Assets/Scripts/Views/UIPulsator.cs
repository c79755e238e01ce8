/*
 * Pulses the object's x and y scale around 1 while pulsating; a repeated StartPulsate keeps the
 * running phase, and StopPulsate restores scale one.
 */
using UnityEngine;

// Pulses its object's scale (a notification dot) while pulsating.
public class UIPulsator : MonoBehaviour
{
    public float amplitude = 0.15f;
    public float period = 1f;

    private bool pulsating;
    private float startTime;

    public void StartPulsate()
    {
        if (!pulsating)
        {
            pulsating = true;
            startTime = Time.time;
        }
    }

    public void StopPulsate()
    {
        pulsating = false;
        transform.localScale = Vector3.one;
    }

    void Update()
    {
        if (pulsating)
        {
            // With the default amplitude and period, scale peaks at 1.15 after 0.25 s and is back
            // to 1 at 0.5 s.
            float s = 1f + amplitude * Mathf.Sin((Time.time - startTime) * 2f * Mathf.PI / period);
            transform.localScale = new Vector3(s, s, 1f);
        }
    }
}
