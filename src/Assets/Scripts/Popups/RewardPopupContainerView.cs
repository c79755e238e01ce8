/*
 * Animates a reward badge from where it spawns to a target. It grows with an overshoot, moves and
 * shrinks toward the target, and a backdrop expands and fades behind it. Setup queues the whole
 * timeline, Update applies the animator values each frame, and the container destroys itself when
 * the movement ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardPopupContainerView : MonoBehaviour {
    private ValueAnimator sizeAnimator;
    private ValueAnimator positionAnimator;
    private ValueAnimator backgroundAnimator;
    private Vector2 startPosition;
    private Vector2 targetPosition;
    public RectTransform backgroundRect;
    public Image backgroundImage;

    /// <summary>
    /// Setup must run before the first Update, because the animators that Update reads are created
    /// here.
    /// </summary>
    public void Setup(RectTransform target) {
        startPosition = transform.position;
        targetPosition = target.position;

        transform.position = startPosition;
        transform.localScale = Vector3.zero;
        backgroundRect.localScale = Vector3.zero;

        positionAnimator = ValueAnimator.Create(gameObject, 0f);
        sizeAnimator = ValueAnimator.Create(gameObject, 0f);
        backgroundAnimator = ValueAnimator.Create(gameObject, 0f);

        // expand
        backgroundAnimator.QueueAnimation(1f, 1.5f, 0f);
        // The size overshoots to 1.3 in 0.4 seconds, then settles to 1 in 0.25 seconds.
        sizeAnimator.QueueAnimation(1.3f, .4f, 0f);
        sizeAnimator.QueueAnimation(1f, .25f, 0f);

        // shrink while still moving
        positionAnimator.QueueAnimation(1, 0.85f, 1.65f);
        sizeAnimator.QueueAnimation(0f, 0.85f, 1f, Easing.Cubic.In);
    }

    /// <summary>
    /// This is a linear blend between the two positions: a value of 0.5 puts the badge halfway.
    /// When the position animator stops animating, the container and its child badge are destroyed.
    /// </summary>
    void Update() {
        if (sizeAnimator.isAnimating) {
            transform.localScale = sizeAnimator.value * Vector3.one;
        }

        if (positionAnimator.isAnimating) {
            var t = positionAnimator.value;
            transform.position = t * targetPosition + (1 - t) * startPosition;
        } else {
            Destroy(gameObject);
        }

        if (backgroundAnimator.isAnimating) {
            var t = backgroundAnimator.value;

            // The backdrop grows to five times its size while its alpha falls from 0.7 at t = 0 to
            // 0 at t = 1.
            backgroundRect.localScale = 5 * t * Vector3.one;
            backgroundImage.color = backgroundImage.color.GetColorWithAlpha(.7f * (1-t));
        }
    }

}
