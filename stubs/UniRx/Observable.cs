// Stand-in for UniRx's Observable operators: handed on to System.Reactive; time-based ones run on game time (MainThreadDispatcher).
using System;
using System.Collections.Generic;
using RxObservable = System.Reactive.Linq.Observable;

namespace UniRx
{
    /// <summary>
    /// Holds only these operators, each passed on to System.Reactive; UniRx's Observable has many
    /// more, which callers cannot use with this stub.
    /// </summary>
    public static class Observable
    {
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return RxObservable.Select(source, selector);
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return RxObservable.Where(source, predicate);
        }

        public static IObservable<TR> CombineLatest<TLeft, TRight, TR>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TR> selector)
        {
            return RxObservable.CombineLatest(left, right, selector);
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, Func<T1, T2, T3, TR> selector)
        {
            return RxObservable.CombineLatest(source1, source2, source3, selector);
        }

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
        {
            return RxObservable.DistinctUntilChanged(source);
        }

        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector)
        {
            return RxObservable.DistinctUntilChanged(source, keySelector);
        }

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            var sources = new List<IObservable<T>> { first };
            sources.AddRange(seconds);
            return RxObservable.Merge(sources);
        }

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan)
        {
            return RxObservable.Buffer(source, timeSpan, MainThreadDispatcher.Scheduler);
        }

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return RxObservable.Delay(source, dueTime, MainThreadDispatcher.Scheduler);
        }

        public static IObservable<long> Interval(TimeSpan period)
        {
            return RxObservable.Interval(period, MainThreadDispatcher.Scheduler);
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReadOnlyReactiveProperty<T>(source);
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return System.ObservableExtensions.Subscribe(source, onNext);
        }
    }
}
