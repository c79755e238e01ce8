// Stand-in for UniRx's ReactiveProperty<T>: a value that tells its subscribers when it changes (and its current value on subscribe).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Unlike UniRx's ReactiveProperty, this stub is not IDisposable, so subscribers never get
    /// OnCompleted, and it has no SetValueAndForceNotify, so setting an equal value never notifies.
    /// </summary>
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        [SerializeField] T value;
        [NonSerialized] Subject<T> publisher;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                if (publisher != null) publisher.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (publisher == null) publisher = new Subject<T>();
            var subscription = publisher.Subscribe(observer);
            observer.OnNext(value);
            return subscription;
        }
    }

    [Serializable]
    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class LongReactiveProperty : ReactiveProperty<long>
    {
        public LongReactiveProperty() { }
        public LongReactiveProperty(long initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }
}
