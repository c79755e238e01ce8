using System;
using UnityEngine;
using UnityEngine.EventSystems;

// Fires onHold on press and keeps repeating it while the press is held;
// a press released before the repeat starts is also a tap.
public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Action onHold;
    public Action onTap;

    public float repeatDelay = 0.5f;
    public float repeatInterval = 0.1f;

    private bool pressed;
    private float nextHoldAt;
    private bool repeated;

    public void OnPointerDown(PointerEventData eventData)
    {
        pressed = true;
        repeated = false;
        nextHoldAt = Time.time + repeatDelay;

        onHold?.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (pressed && !repeated)
        {
            onTap?.Invoke();
        }
        pressed = false;
    }

    private void OnDisable()
    {
        pressed = false;
    }

    private void Update()
    {
        if (pressed && Time.time >= nextHoldAt)
        {
            repeated = true;
            nextHoldAt = Time.time + repeatInterval;

            onHold?.Invoke();
        }
    }
}
