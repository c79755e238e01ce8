/*
 * Base for tappable building cards: it holds the injected id and data, lifts the card on request
 * and shrinks it while pressed, leaving content and tap eligibility to subclasses. _Inject must
 * run first, since it stores the data, wires the main button to the onClick event and creates the
 * animators before calling the subclass OnCreate. The animators hold target values, and Update
 * copies them to the RectTransform only while they are animating.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


public abstract class BuildingCardView : RAEMonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    const int MOVE_UP_DISTANCE = 8;
    const float SCALE_AFTER_CLICK = 0.92f;
    const float BASE_SCALE = 1;

    public RectTransform rectTransform;
    public GameObject arrowTarget;

    float baseX;
    float baseY;
    ValueAnimator yPositionAnimator;
    ValueAnimator scaleAnimator;
    public Button mainButton;
    bool selected;

    protected object data;
    [NonSerialized][HideInInspector] public string id;

    /// <summary>
    /// Each accessor assumes one runtime type for data: the Building ones throw a
    /// NullReferenceException for anything else, and rank throws InvalidCastException unless data
    /// is a boxed int.
    /// </summary>
    public int district => (data as Building).district;
    public int building => (data as Building).building;
    public CastleModel castle => (data as CastleModel);
    public int rank => (int)data;

    public event Action<BuildingCardView> onClick;

    public void _Inject(string id, object data) {
        this.id = id;
        this.data = data;

        mainButton.onClick.AddListener(HandleClick);

        Initialize();
        OnCreate();
    }

    public void Destroy() {

        Destroy(gameObject);
        OnDestroy();
    }
    public abstract void OnCreate();
    public abstract void OnDestroy();

    void Initialize() {
        yPositionAnimator = ValueAnimator.Create(gameObject, 0);
        scaleAnimator = ValueAnimator.Create(gameObject, 0);
        // Scale starts at 1 so the first press animates down from full size rather than from 0.
        scaleAnimator.SetValue(BASE_SCALE);

        // The resting position is captured once here; MoveUp and MoveDown offset from it, so later
        // layout moves are not picked up.
        baseX = rectTransform.anchoredPosition.x;
        baseY = rectTransform.anchoredPosition.y;
    }

    public virtual void Update() {

        // Y pos
        if (yPositionAnimator != null && yPositionAnimator.isAnimating) {
            rectTransform.anchoredPosition = new Vector2(baseX, yPositionAnimator.value);
        }

        // scale
        if (scaleAnimator != null && scaleAnimator.isAnimating) {
            rectTransform.localScale = new Vector3(scaleAnimator.value, scaleAnimator.value, BASE_SCALE);
        }
    }

    public void MoveUp(bool animated) {
        yPositionAnimator.ClearQueue();
        if (animated) {
            yPositionAnimator.QueueAnimation(baseY + MOVE_UP_DISTANCE, 0.32f);
        }
        else {
            // Update writes the position only while animating, so the instant path sets both the
            // animator and the RectTransform; with baseY 100 the card sits at 108.
            yPositionAnimator.SetValue(baseY + MOVE_UP_DISTANCE);
            rectTransform.anchoredPosition = new Vector2(baseX, baseY + MOVE_UP_DISTANCE);
        }
    }
    public void MoveDown(bool animated) {
        yPositionAnimator.ClearQueue();
        if (animated) {
            yPositionAnimator.QueueAnimation(baseY, 0.32f);
        }
        else {
            yPositionAnimator.SetValue(baseY);
            rectTransform.anchoredPosition = new Vector2(baseX, baseY);
        }
    }

    public void ShowAsSelected(bool selected) {
        this.selected = selected;
    }

    void HandleClick() {
        if (onClick != null) {
            onClick(this);
        }
    }

    public void OnPointerDown(PointerEventData pointerEventData) {

        // get scale value
        if (selected == false && CanTap()) {

            scaleAnimator.ClearQueue();
            scaleAnimator.QueueAnimation(SCALE_AFTER_CLICK, 0.1f);
        }
    }

    public void OnPointerUp(PointerEventData pointerEventData) {

        // Release always queues a return to full size, even when the press did not shrink the
        // card.
        scaleAnimator.ClearQueue();
        scaleAnimator.QueueAnimation(BASE_SCALE, 0.1f);
    }

    public abstract bool CanTap();
}
