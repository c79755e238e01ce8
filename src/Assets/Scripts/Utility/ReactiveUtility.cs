/*
 * Adds Stay, which turns any stream into a flag that is true while values keep arriving. Each
 * subscription counts live values: a value raises the count and emits true, and its copy delayed
 * by the given seconds lowers it.
 */
using System;
using UniRx;

public static class ReactiveUtility
{
    /// <summary>
    /// Starts with initialValue, then emits true on each value of the source and false once seconds of
    /// game time pass without a new one.
    /// </summary>
    public static IObservable<bool> Stay<T>(this IObservable<T> source, float seconds, bool initialValue)
    {
        return new StayObservable<T>(source, seconds, initialValue);
    }

    private class StayObservable<T> : IObservable<bool>
    {
        private readonly IObservable<T> source;
        private readonly float seconds;
        private readonly bool initialValue;

        public StayObservable(IObservable<T> source, float seconds, bool initialValue)
        {
            this.source = source;
            this.seconds = seconds;
            this.initialValue = initialValue;
        }

        public IDisposable Subscribe(IObserver<bool> observer)
        {
            int pending = 0;
            CompositeDisposable disposables = new CompositeDisposable();
            observer.OnNext(initialValue);
            source.Subscribe(_ => {
                pending++;
                observer.OnNext(true);
            }).AddTo(disposables);
            // Example with 2 s: values at 0 s and 1 s raise pending to 2; their delayed copies at
            // 2 s and 3 s bring it to 1 then 0, so false comes only at 3 s.
            source.Delay(TimeSpan.FromSeconds(seconds)).Subscribe(_ => {
                pending--;
                if (pending == 0)
                {
                    observer.OnNext(false);
                }
            }).AddTo(disposables);
            // Disposing the result stops both inner subscriptions.
            return disposables;
        }
    }
}
