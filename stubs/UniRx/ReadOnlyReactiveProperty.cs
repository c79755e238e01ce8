// Stand-in for UniRx's ReadOnlyReactiveProperty<T>: keeps the latest value of a source (skipping repeats) and replays it on subscribe.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public class ReadOnlyReactiveProperty<T> : IObservable<T>
    {
        readonly Subject<T> publisher = new Subject<T>();
        T latestValue;
        bool canPublishValueOnSubscribe;

        public ReadOnlyReactiveProperty(IObservable<T> source)
        {
            // The source subscription is not kept and there is no Dispose, unlike UniRx, whose
            // ReadOnlyReactiveProperty is IDisposable and can unsubscribe from the source.
            source.Subscribe(new Observer(this));
        }

        public T Value
        {
            get { return latestValue; }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = publisher.Subscribe(observer);
            if (canPublishValueOnSubscribe) observer.OnNext(latestValue);
            return subscription;
        }

        class Observer : IObserver<T>
        {
            readonly ReadOnlyReactiveProperty<T> parent;

            public Observer(ReadOnlyReactiveProperty<T> parent)
            {
                this.parent = parent;
            }

            public void OnNext(T value)
            {
                if (parent.canPublishValueOnSubscribe && EqualityComparer<T>.Default.Equals(parent.latestValue, value)) return;
                parent.latestValue = value;
                parent.canPublishValueOnSubscribe = true;
                parent.publisher.OnNext(value);
            }

            public void OnError(Exception error)
            {
                parent.publisher.OnError(error);
            }

            public void OnCompleted()
            {
                parent.publisher.OnCompleted();
            }
        }
    }
}
