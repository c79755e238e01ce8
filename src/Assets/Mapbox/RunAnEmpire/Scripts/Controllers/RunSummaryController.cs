using System;
using UnityEngine;


public class RunSummaryController : RAEObject {
    private RunSummaryView view;

    public RunSummaryController(GameObject parent, RunSummaryModel run, PlayerModel raider, PlayerModel target) {
        GameObject asview = GameObject.Instantiate(store.runSummary);
        asview.transform.SetParent(parent.transform, false);

        view = asview.GetComponent<RunSummaryView>();
        view.Initialize();
        
        view.Setup(run, raider, target);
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
