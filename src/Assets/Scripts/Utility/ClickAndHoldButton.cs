using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickAndHoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Called when the player initially presses the screen.
    /// </summary>
    public Action onStartClick;
    /// <summary>
    /// Called when the player releases their press.
    /// </summary>
    public Action onEndClick;
    /// <summary>
    /// Called when the player has been holding for the expected duration.
    /// </summary>
    public Action onDurationClick;
    /// <summary>
    /// When the player has been holding the button for this amount of time, the onDurationClick action will be called one time.
    /// </summary>
    public float expectedDuration;

    /// <summary>
    /// Time the player initially pressed down on the button.
    /// </summary>
    public float startTime { get; private set; }
    /// <summary>
    /// Whether or not the player is currently pressing the button.
    /// </summary>
    public bool beingClicked { get; private set; }
    /// <summary>
    /// If the player is pressing, how long have they been holding it.
    /// </summary>
    public float duration
    {
        get
        {
            // Reads zero once released, so Update cannot fire the Duration Click after the player
            // lets go.
            return beingClicked ? Time.time - startTime : 0.0f;
        }
    }

    /// <summary>
    /// Flag to ensure that the Duration Click is only called once per click.
    /// </summary>
    private bool signaledDurationClick;

    private void Start()
    {
        // A zero duration would disable the Duration Click in Update, so an unset duration falls
        // back to one second. A nonzero value given to Setup before Start is kept.
        if (expectedDuration == 0) Setup(1);
    }

    /// <summary>
    /// Setup this button with the given expected duration for a Duration Click.
    /// </summary>
    /// <param name="expectedDuration">Seconds. When the player has been holding this button for this amount of time, a Duration Click will occur.</param>
    public void Setup(float expectedDuration)
    {
        this.expectedDuration = expectedDuration;
    }

    /// <summary>
    /// Called by the system when the player first presses the button.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        startTime = Time.time;
        beingClicked = true;
        // Cleared on every new press so each press can fire onDurationClick at most once.
        signaledDurationClick = false;

        onStartClick?.Invoke();
    }

    /// <summary>
    /// Called by the system when the player releases the button.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerUp(PointerEventData eventData)
    {
        // The signaled flag is left as is here. The next press resets it.
        beingClicked = false;

        onEndClick?.Invoke();
    }

    protected virtual void Update()
    {
        // A duration of zero turns the Duration Click off. The comparison is strict, so the click
        // fires on the first frame after the duration has fully passed.
        if (expectedDuration != 0 &&
            duration > expectedDuration &&
            !signaledDurationClick)
        {
            onDurationClick?.Invoke();
            signaledDurationClick = true;
        }
    }
}
