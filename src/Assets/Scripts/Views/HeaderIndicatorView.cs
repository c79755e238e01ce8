/*
 * Shows a count label with an optional pulse. After each count change it widens the hitbox to the
 * container width plus 20.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HeaderIndicatorView : RAEMonoBehaviour
{
    public Button button;
    public TMP_Text countText;
    public RectTransform hitbox;
    public RectTransform container;
    public RectTransform notification;
    public UIPulsator pulsator;

    public void SetCount(string count)
    {
        countText.text = count;

        // The 0.1 s delay means the container width is read after the new text has been set.
        DoAfterDelay(0.1f, () => {
            hitbox.sizeDelta = new Vector2(container.rect.width + 20f, hitbox.sizeDelta.y);
        });
    }

    public void StartPulsate()
    {
        pulsator.StartPulsate();
    }

    public void StopPulsate()
    {
        pulsator.StopPulsate();
    }
}
