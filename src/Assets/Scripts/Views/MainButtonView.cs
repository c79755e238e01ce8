/*
 * A click-and-hold button that raises onClick either on release or, in duration mode, once a hold
 * completes. Initialize must be called to hook the base class events. In duration mode the fill
 * image tracks duration / expectedDuration every frame, and a hint text shows while the button is
 * pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainButtonView : ClickAndHoldButton
{
    public TMP_Text mainText;
    public TMP_Text indicationText;
    public Image fillImage;
    public Graphic buttonImage;

    private bool useDuration;

    public event Action onClick;

    public string text
    {
        set { mainText.text = value; }
    }

    public Color color
    {
        set { buttonImage.color = value; }
    }

    public void Initialize()
    {
        indicationText.gameObject.SetActive(false);

        onStartClick += HandleStartClick;
        onEndClick += HandleEndClick;
        onDurationClick += HandleDurationClick;
    }

    public void EnableDurationClick()
    {
        // The hint text is only made visible when a press starts.
        indicationText.text = "TAP AND HOLD";
        useDuration = true;
    }

    public void DisableDurationClick()
    {
        fillImage.fillAmount = 0f;
        indicationText.gameObject.SetActive(false);
        useDuration = false;
    }

    private void HandleStartClick()
    {
        if (useDuration)
        {
            indicationText.gameObject.SetActive(true);
        }
    }

    private void HandleEndClick()
    {
        if (!useDuration)
        {
            if (onClick != null)
            {
                onClick();
            }
        }
        else
        {
            // Releasing before the hold completes empties the fill, for example at 0.5 of a 1.0 s
            // hold.
            if (duration < expectedDuration)
            {
                fillImage.fillAmount = 0f;
            }

            indicationText.gameObject.SetActive(false);
        }
    }

    private void HandleDurationClick()
    {
        // In duration mode onClick comes only from the completed hold, never from the release.
        if (useDuration && onClick != null)
        {
            onClick();
        }
    }

    protected override void Update()
    {
        base.Update();

        if (useDuration && beingClicked)
        {
            fillImage.fillAmount = duration / expectedDuration;
        }
    }
}
