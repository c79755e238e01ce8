// Stand-in for UniRx's CompositeDisposable: hands on to System.Reactive's CompositeDisposable.
using System;

namespace UniRx
{
    /// <summary>
    /// Unlike UniRx's, offers only Add and Dispose.
    /// </summary>
    public sealed class CompositeDisposable : IDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();

        public void Add(IDisposable item)
        {
            inner.Add(item);
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }
}
