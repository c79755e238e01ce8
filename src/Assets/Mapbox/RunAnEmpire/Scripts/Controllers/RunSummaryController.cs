/*
 * Creates a run summary panel under a parent, fills it from the run and both players, and shows
 * it. Subscribers to onDone are attached directly to the view's main click.
 */
using System;
using UnityEngine;


public class RunSummaryController : RAEObject {
    private RunSummaryView view;

    public RunSummaryController(GameObject parent, RunSummaryModel run, PlayerModel raider, PlayerModel target) {
        GameObject runSummary = GameObject.Instantiate(store.runSummary);
        runSummary.transform.SetParent(parent.transform, false);

        view = runSummary.GetComponent<RunSummaryView>();
        view.Initialize();
        
        view.Setup(run, raider, target);
        // Hides it first so Show(true) always starts from the hidden state.
        view.Hide(false);
        view.Show(true);
    }

    public event Action onDone {
        add {
            view.onMainClick += value;
        }
        remove {
            view.onMainClick -= value;
        }
    }

    public void Destroy() {
        view.Destroy();
    }
}
