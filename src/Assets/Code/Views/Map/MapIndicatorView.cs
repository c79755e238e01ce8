/*
 * Base for indicators floating above map hexes. They scale in and out with sizeAnimator, can
 * bounce and wiggle in a repeating loop, and place themselves and their parent from bottomY and
 * yOffset. Update applies only the size animation while it runs; jump and wiggle apply once sizing
 * is done. Initialize must run after parenting, since it captures and then zeroes the parent's
 * scale. Subclasses overriding Update call base.Update to keep this.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public abstract class MapIndicatorView : RAEMonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Static flag set by every indicator press; nothing in this class clears it.
    /// </summary>
    public static bool PRESSED_ON_INDICATOR = false;

    public Action onClick;
    public GameObject arrowTarget;

    const float APPEAR_DURATION = 0.2f;
    const float Y_JUMP = 50;
    /// <summary>
    /// Starts at Y_JUMP, so the indicator rests 50 units above the parent before any offset is set.
    /// </summary>
    float _yOffset = Y_JUMP;
    float _bottomY;
    bool _bounce;

    public float bottomY {
        get
        {
            return _bottomY;
        }
        set {
            _bottomY = value;
            ResetPosition();
        }
    }

    public bool bounce {
        get
        {
            return _bounce;
        }
        set
        {
            if (value)
            {
                StartBounce();
            }
            else
            {
                StopBounce();
            }
        }
    }

    public float yOffset
    {
        get
        {
            return _yOffset;
        }
        set
        {
            _yOffset = value;
            ResetPosition();
        }
    }

    void ResetPosition()
    {
        // The parent sits MAP_SCALE plus bottomY up at z -1. This transform sits at yOffset plus
        // the current jump value, at z -2.
        transform.parent.localPosition = new Vector3(
            0,
            Consts.MAP_SCALE + _bottomY, -1);
        transform.localPosition = new Vector3(0, _yOffset + jumpAnimator.value, -2);
    }

    public void OnPointerDown(PointerEventData e)
    {
        if(onClick != null)
        {
            onClick();
        }
        PRESSED_ON_INDICATOR = true;
    }

    public ValueAnimator jumpAnimator;
    public ValueAnimator wiggleAnimator;
    public ValueAnimator sizeAnimator;
    [HideInInspector]
    public bool persistent;


    float baseParentScale;

    public void Initialize()
    {
        baseParentScale = transform.parent.localScale.x;
        transform.parent.localScale = Vector2.zero;
        sizeAnimator.SetValue(0);
        Show();
    }

    protected virtual void Update()
    {
        if (sizeAnimator.isAnimating)
        {
            // Parent scale runs from 0 to the scale captured in Initialize.
            transform.parent.localScale = (baseParentScale * sizeAnimator.value) * new Vector2(1, 1);
        }
        else
        {
            if (jumpAnimator.isAnimating)
            {
                // The self-assignment runs the setter, whose ResetPosition applies the current
                // jump value.
                bottomY = bottomY;
            }

            if (wiggleAnimator.isAnimating)
            {
                transform.localRotation = Quaternion.identity;
                transform.Rotate(new Vector3(0, 0, wiggleAnimator.value));
            }
        }
    }

    public void StartBounce()
    {
        // The guard stops a second call from starting a second _Bounce chain beside the running
        // one.
        if (!bounce)
        {
            _bounce = true;
            _Bounce();
        }
    }

    public void StopBounce()
    {
        _bounce = false;
    }

    void _Bounce()
    {
        // The chain stops once bounce is cleared or the object is destroyed. Each cycle jumps 50
        // up and back, runs six 0.1 s wiggle steps, and schedules the next after 1.5–2 s.
        if (bounce && this)
        {
            jumpAnimator.ClearQueue();
            jumpAnimator.QueueAnimation(Y_JUMP, APPEAR_DURATION);
            jumpAnimator.QueueAnimation(0, APPEAR_DURATION, APPEAR_DURATION);

            wiggleAnimator.ClearQueue();
            wiggleAnimator.QueueAnimation(-10, .1f, 0);
            wiggleAnimator.QueueAnimation(15, .1f, 0);
            wiggleAnimator.QueueAnimation(-20, .1f, 0);
            wiggleAnimator.QueueAnimation(15, .1f, 0);
            wiggleAnimator.QueueAnimation(-10, .1f, 0);
            wiggleAnimator.QueueAnimation(0, .1f, 0);

            DoAfterDelay(UnityEngine.Random.Range(1.5f, 2), _Bounce);
        }
    }

    public void Show()
    {
        sizeAnimator.ClearQueue();
        // Grows to full size in 0.3 s; Hide shrinks in 0.2 s.
        sizeAnimator.QueueAnimation(1, .3f);
    }

    public void Hide()
    {
        sizeAnimator.ClearQueue();
        sizeAnimator.QueueAnimation(0, APPEAR_DURATION);
    }

    public void Destroy()
    {
        Hide();
        // Waiting for the hide to finish first, then the parent object goes with this indicator.
        DoAfterDelay(APPEAR_DURATION, () => {
            Destroy(transform.parent.gameObject);
        });
    }

    public void AddTutorialArrow()
    {
        if(arrowTarget != null)
        {
            TutorialArrow.CreateTutorialArrow(arrowTarget, Vector2.up);
        }
    }

    public void RemoveTutorialArrow()
    {
        if (arrowTarget != null)
        {
            TutorialArrow.ClearTutorialArrow(arrowTarget);
        }
    }
}
