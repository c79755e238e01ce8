/*
 * Animates a border gradient shader through its _Distance property. Initialize must run first: it
 * gives the image its own material copy and a ValueAnimator parked at the faded-out size, then
 * hides the object. FadeIn shows the object and animates toward a given size, while FadeOut
 * animates back to the faded-out size. Each frame, Update copies the animated value into the
 * material and hides the object once a fade-out has finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class BorderGradientView : PRISARENMonoBehaviour
{
    public const float FADE_OUT_HEX_SIZE = 1.5f;

    public Image image;

    public float hexSize = 0.18f;

    ValueAnimator fadeAnimator;
    Material material;

    bool fadingOut = false;

    public void Initialize()
    {
        // The copy lets the SetFloat calls here change only this image, not the shared original
        // material.
        material = new Material(image.material);
        image.material = material;
        fadingOut = false;
        fadeAnimator = gameObject.AddComponent<ValueAnimator>();
        fadeAnimator.SetValue(FADE_OUT_HEX_SIZE);
        material.SetFloat("_Distance", fadeAnimator.value);
        material.SetFloat("_YOffset", 0);
        material.SetFloat("_Ratio", uiManager.viewportPixelHeight / uiManager.viewportPixelWidth);
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (fadeAnimator.isAnimating)
        {
            material.SetFloat("_Distance", fadeAnimator.value);
        }
        else if (fadingOut)
        {
            // This is reached on the first frame after a FadeOut animation ends. FadeIn clears the
            // flag, so a fade-in that interrupts a fade-out is not hidden.
            fadingOut = false;
            gameObject.SetActive(false);
        }
    }

    public void FadeIn(float size)
    {
        fadingOut = false;
        gameObject.SetActive(true);
        fadeAnimator.ClearQueue();
        fadeAnimator.QueueAnimation(size, 0.5f);
    }

    public void FadeOut()
    {
        fadingOut = true;
        fadeAnimator.ClearQueue();
        fadeAnimator.QueueAnimation(FADE_OUT_HEX_SIZE, 0.5f);
    }

    public void SetYOffset (float yOffset)
    {
        material.SetFloat("_YOffset", yOffset + 0.1f);
    }
}
