using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The ButtonAnimator will shrink the attached button when it is clicked.
/// </summary>
public class ButtonAnimator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    // The scale the object should go to upon being clicked
    private const float SCALE_AFTER_CLICK = 0.92f;
    // The base value of a scale
    private const float BASE_SCALE = 1f;

    private RectTransform rectTransform;

    private ValueAnimator animator;

    private void Start()
    {
        rectTransform = this.GetComponent<RectTransform>();

        animator = ValueAnimator.Create(this.gameObject, 0);
        animator.SetValue(BASE_SCALE);
    }

    private void Update()
    {
        if (animator.isAnimating)
        {
            rectTransform.localScale = new Vector3(
                animator.value,
                animator.value,
                BASE_SCALE);
        }
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        animator.ClearQueue();
        animator.QueueAnimation(SCALE_AFTER_CLICK, 0.1f);
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        animator.ClearQueue();
        animator.QueueAnimation(BASE_SCALE, 0.1f);
    }
}
