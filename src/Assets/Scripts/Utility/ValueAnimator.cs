using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Animates a float value through queued animations, played one after the other.
/// Each animation waits its own delay, then eases from the current value to its target.
/// </summary>
public class ValueAnimator : MonoBehaviour
{
    private class Animation
    {
        public float target;
        public float duration;
        public float delay;
        public float speed;
        public EasingFunction easing;

        public bool started;
        public float elapsed;
        public float from;
    }

    private Queue<Animation> queue = new Queue<Animation>();
    private FloatReactiveProperty _value = new FloatReactiveProperty(0);

    // the frame the last final value was written in: the animator shows as animating until the next one is over
    private int finishedFrame = -2;

    public float value
    {
        get { return _value.Value; }
        set { SetValue(value); }
    }

    public IObservable<float> reactiveValue
    {
        get { return _value; }
    }

    public bool isAnimating
    {
        get { return queue.Count > 0 || Time.frameCount <= finishedFrame + 1; }
    }

    public static ValueAnimator Create(GameObject go, float initialValue)
    {
        ValueAnimator animator = go.AddComponent<ValueAnimator>();
        animator.SetValue(initialValue);
        return animator;
    }

    public static float GetDurationForSpeed(float from, float to, float speed, float minDuration)
    {
        return Mathf.Max(Mathf.Abs(to - from) / speed, minDuration);
    }

    public void SetValue(float value)
    {
        _value.Value = value;
    }

    public void QueueAnimation(float target, float duration, float delay = 0, EasingFunction easing = null)
    {
        queue.Enqueue(new Animation { target = target, duration = duration, delay = delay, easing = easing });
    }

    /// <summary>
    /// Queues an animation whose duration comes from the speed, once its start value is known (at least minDuration).
    /// </summary>
    public void QueueAnimationWithSpeed(float target, float speed, float delay, float minDuration, EasingFunction easing = null)
    {
        queue.Enqueue(new Animation { target = target, speed = speed, duration = minDuration, delay = delay, easing = easing });
    }

    public void ClearQueue()
    {
        queue.Clear();
    }

    /// <summary>
    /// Jumps to the end of every queued animation.
    /// </summary>
    public void Finish()
    {
        if (queue.Count == 0)
        {
            return;
        }

        float target = value;
        foreach (Animation animation in queue)
        {
            target = animation.target;
        }
        queue.Clear();
        SetValue(target);
        finishedFrame = Time.frameCount;
    }

    void Update()
    {
        if (queue.Count == 0)
        {
            return;
        }

        Animation current = queue.Peek();
        current.elapsed += Time.deltaTime;
        if (current.elapsed < current.delay)
        {
            return;
        }

        if (!current.started)
        {
            current.started = true;
            current.from = value;
            if (current.speed > 0)
            {
                current.duration = GetDurationForSpeed(current.from, current.target, current.speed, current.duration);
            }
        }

        float t = current.duration <= 0 ? 1 : Mathf.Clamp01((current.elapsed - current.delay) / current.duration);
        if (t >= 1)
        {
            queue.Dequeue();
            SetValue(current.target);
            finishedFrame = Time.frameCount;
            return;
        }

        EasingFunction easing = current.easing ?? Easing.Sinusoidal.InOut;
        SetValue(current.from + (current.target - current.from) * easing(t));
    }
}
