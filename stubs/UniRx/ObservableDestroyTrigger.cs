// Stand-in for UniRx's ObservableDestroyTrigger: a component that disposes what was tied to its GameObject when it is destroyed.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        CompositeDisposable disposablesOnDestroy = new CompositeDisposable();

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            disposablesOnDestroy.Add(disposable);
        }

        // Instantiate's copy disposes only what is tied to the copy.
        internal override void ResetForCopy()
        {
            base.ResetForCopy();
            disposablesOnDestroy = new CompositeDisposable();
        }

        void OnDestroy()
        {
            disposablesOnDestroy.Dispose();
        }
    }
}
