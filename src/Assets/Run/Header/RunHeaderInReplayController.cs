/*
 * Drives the same run header view during a replay. Instead of listening to the run state, it is
 * handed values through Update. It keeps distance and duration for the view to read back, and it
 * passes the counts straight on.
 */
using UnityEngine;
using System;
using UniRx;

public class RunHeaderInReplayController : PRISARENObject, RunHeaderDelegate {
	RunHeaderView view;

	private float distance;
	private long duration;

	public RunHeaderInReplayController(GameObject parent) {
		GameObject runHeader = GameObject.Instantiate(PrefabStore.store.runHeader);
		runHeader.transform.SetParent(parent.transform, false);

		view = runHeader.GetComponent<RunHeaderView> ();
		view.Initialize(this);

		Economy economy = stateManager.worldState.economy;

		if (economy.CanCaptureCastle()) {
			view.ShowCastle();
		} else {
			view.HideCastle();
		}

		view.SetHexCount (0, 0, 0, 0);
	}


	public void Show() {
		view.Show();
	}

	public void Destroy() {
		GameObject.Destroy(view.gameObject);
	}

	/// <summary>
	/// The last value goes into the view's crate slot, in the same position the live controller
	/// uses for crateCount.
	/// </summary>
	public void Update(float distance, long duration, int hexCount, BigInteger coinEarned, int castleCount, int gemCount) {
		this.distance = distance;
		this.duration = duration;
		this.view.SetHexCount(hexCount, coinEarned, castleCount, gemCount);
	}

	/// <summary>
	/// These are explicit interface members, so they can only be reached through RunHeaderDelegate.
	/// Duration is taken as whole seconds, so 125 becomes 2 minutes 5 seconds.
	/// </summary>
	TimeSpan RunHeaderDelegate.GetDuration () { return TimeSpan.FromSeconds (duration); }
	float RunHeaderDelegate.GetDistance () { return (distance / 1000.0f); }
	public IObservable<bool> GetConnectivity () { return ConnectivityTester.connectivity; }
}
