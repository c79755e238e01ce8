/*
 * Drives the run header during a live run. The constructor builds the header view from a prefab
 * under the given parent, with all counts at zero, and shows the castle only when the economy
 * allows capturing one. When a run starts, and on each hex walked on, the counts are recomputed
 * from the run state. The view reads duration, distance and connectivity back through the
 * RunHeaderDelegate methods.
 */
using UnityEngine;
using System;
using UniRx;

public class RunHeaderController : PRISARENObject, RunHeaderDelegate {
	RunHeaderView view;

	public RunHeaderController(GameObject parent) {
		GameObject runHeader = GameObject.Instantiate(PrefabStore.store.runHeader);
		runHeader.transform.SetParent(parent.transform, false);

		view = runHeader.GetComponent<RunHeaderView> ();
		view.Initialize(this);
		view.SetHexCount (0, 0, 0, 0);

		Economy economy = stateManager.worldState.economy;

		if (economy.CanCaptureCastle()) {
			view.ShowCastle();
		} else {
			view.HideCastle();
		}

		stateManager.runState.onRunStarted += HandleRunStart;
		stateManager.runState.onWalkOnHex += HandleWalkOnHex;
	}

	public void Show() {
		view.Show();
	}

	public void Hide() {
		view.Hide();
	}
		
	public bool IsVisible() {
		return view.IsVisible();
	}
		
	private void HandleRunStart () {
		_HandleReset ();
	}

	/// <summary>
	/// The hex arguments are ignored; every step recomputes all counts from the run state.
	/// </summary>
	private void HandleWalkOnHex (HexModel hex, RunHexModel runHexModel) {
		_HandleReset ();
	}

	private void _HandleReset () {
		int hexCount = stateManager.runState.hexesRunThroughCount;
		// The coins are derived from the hex count by the economy rather than read from the run
		// state.
		view.SetHexCount(hexCount, stateManager.worldState.economy.GetCoinsCollectedDuringRun(hexCount), stateManager.runState.castleCount, stateManager.runState.crateCount);
	}

	public TimeSpan GetDuration () { return stateManager.runState.runDuration; }
	/// <summary>
	/// Divides the stored distance by 1000, so 2500 is shown as 2.5.
	/// </summary>
	public float GetDistance () { return stateManager.runState.distance / 1000.0f; }
	public IObservable<bool> GetConnectivity () { return ConnectivityTester.connectivity; }
}
