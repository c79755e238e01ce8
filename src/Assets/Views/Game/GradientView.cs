/*
 * Tints a full-screen Image with one of two colours and fades its alpha between 0 and 1 through a
 * ValueAnimator added to the same object. Initialize must run before Update or any setter, since
 * all of them use the animator, and it starts fully clear. The chosen colour's own alpha is
 * multiplied by the animated value, so a new colour shows at once and only its strength fades.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The top or bottom screen tint: the normal colour, the raid colour, or clear.
/// </summary>
public class GradientView : MonoBehaviour
{
    const float FADE_DURATION = 0.5f;

    public Image image;

    public Color normalColor = Color.white;
    public Color raidColor = Color.red;

    ValueAnimator alphaAnimator;
    Color color;

    public void Initialize()
    {
        alphaAnimator = gameObject.AddComponent<ValueAnimator>();
        alphaAnimator.SetValue(0);
        color = normalColor;
        ApplyColor();
    }

    void Update()
    {
        if (alphaAnimator.isAnimating)
        {
            ApplyColor();
        }
    }

    public void Clear(bool animate)
    {
        FadeTo(0, animate);
    }

    public void SetRaidColor(bool animate)
    {
        color = raidColor;
        FadeTo(1, animate);
    }

    public void SetNormalColor(bool animate)
    {
        color = normalColor;
        FadeTo(1, animate);
    }

    void FadeTo(float alpha, bool animate)
    {
        alphaAnimator.ClearQueue();
        if (animate)
        {
            alphaAnimator.QueueAnimation(alpha, FADE_DURATION);
        }
        else
        {
            alphaAnimator.SetValue(alpha);
        }
        ApplyColor();
    }

    void ApplyColor()
    {
        image.color = new Color(color.r, color.g, color.b, color.a * alphaAnimator.value);
    }
}
