/*
 * Pops up a "+coins" label that grows while rising, then shrinks back and destroys itself 2.5
 * seconds after setup. Create instantiates the prefab at the parent's origin and calls Setup,
 * which queues the animator values that Update turns into height and scale each frame.
 */
using UnityEngine;
using TMPro;

public class ControlPointIndicatorView : MonoBehaviour
{
    const float TOTAL_DURATION = 2.5f;
    const float RISE_DURATION = 1f;
    public TMP_Text text;
    public SpriteRenderer coinRenderer;

    ValueAnimator animator;
    float destroyAt;
    float startY;

    public static void Create(GameObject parent, BigInteger quantity)
    {
        GameObject go = GameObject.Instantiate(PrefabStore.store.controlPointIndicator);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = (Consts.MAP_SCALE) * Vector3.one / 5;

        var controller = go.GetComponent<ControlPointIndicatorView>();
        controller.Setup(quantity);
    }

    void Setup(BigInteger quantity)
    {
        text.text = "+" + quantity.ToPrettyCoinString();

        coinRenderer.sprite = CoinImage.currentCoin;

        animator = ValueAnimator.Create(gameObject, 0);
        // The animator goes up to 1 with exponential ease-out, then back to 0. Its value drives
        // both height and scale in Update.
        animator.QueueAnimation(1, RISE_DURATION, 0, Easing.Exponential.Out);
        animator.QueueAnimation(0, RISE_DURATION, 0.5f);

        destroyAt = Time.time + TOTAL_DURATION;

        startY = transform.localPosition.y;

        // Scale starts at zero so nothing is visible until Update applies the animated scale.
        transform.localScale = Vector3.zero;
    }

    void Update()
    {
        if (animator.isAnimating)
        {
            // destroyAt minus 1.5 s is the end of the first RISE_DURATION second, so height
            // follows the value only while rising and then stays put.
            if (Time.time < destroyAt - (TOTAL_DURATION - RISE_DURATION))
            {
                transform.localPosition = new Vector3(gameObject.transform.localPosition.x, startY + (animator.value * Consts.MAP_SCALE));
            }
            // Full size is reached at value 0.5 (value times 2, capped at 1), e.g. value 0.25
            // gives half size, so it shrinks only late in the fall.
            transform.localScale = Consts.MAP_SCALE * Mathf.Min(animator.value * 2, 1) * Vector3.one / 5;
        }

        if (Time.time > destroyAt)
        {
            Destroy(gameObject);
        }
    }
}
