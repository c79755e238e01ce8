// Stand-in for UniRx's ReactiveCollection<T>: a Collection<T> that tells subscribers about adds, removes, clears and count changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public int Index { get; private set; }
        public T Value { get; private set; }

        public CollectionAddEvent(int index, T value) : this()
        {
            Index = index;
            Value = value;
        }
    }

    public struct CollectionRemoveEvent<T>
    {
        public int Index { get; private set; }
        public T Value { get; private set; }

        public CollectionRemoveEvent(int index, T value) : this()
        {
            Index = index;
            Value = value;
        }
    }

    /// <summary>
    /// Setting an item by index raises no event here, while UniRx's class reports it through
    /// ObserveReplace; Move and ObserveMove are absent too, and ObserveCountChanged takes no
    /// notifyCurrentCount flag.
    /// </summary>
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>
    {
        [NonSerialized] Subject<CollectionAddEvent<T>> collectionAdd;
        [NonSerialized] Subject<CollectionRemoveEvent<T>> collectionRemove;
        [NonSerialized] Subject<Unit> collectionReset;
        [NonSerialized] Subject<int> countChanged;

        public ReactiveCollection() { }

        public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection)) { }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (collectionAdd != null) collectionAdd.OnNext(new CollectionAddEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            T oldItem = this[index];
            base.RemoveItem(index);
            if (collectionRemove != null) collectionRemove.OnNext(new CollectionRemoveEvent<T>(index, oldItem));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        protected override void ClearItems()
        {
            int beforeCount = Count;
            base.ClearItems();
            if (collectionReset != null) collectionReset.OnNext(Unit.Default);
            if (beforeCount > 0 && countChanged != null) countChanged.OnNext(Count);
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd()
        {
            return collectionAdd ?? (collectionAdd = new Subject<CollectionAddEvent<T>>());
        }

        public IObservable<CollectionRemoveEvent<T>> ObserveRemove()
        {
            return collectionRemove ?? (collectionRemove = new Subject<CollectionRemoveEvent<T>>());
        }

        public IObservable<Unit> ObserveReset()
        {
            return collectionReset ?? (collectionReset = new Subject<Unit>());
        }

        public IObservable<int> ObserveCountChanged()
        {
            return countChanged ?? (countChanged = new Subject<int>());
        }
    }
}
