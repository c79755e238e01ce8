/*
 * Base class of every tutorial step. The manager injects itself and reads ID, dependencies, IsASAP
 * and CanExecute to decide when a step starts, then calls OnStart and later OnEnd. Steps finish by
 * calling End or Fail, which call back into the manager. Protected shortcuts reach game state and
 * UI through the injected manager, so _Inject must run before OnStart.
 */
using PRISAREN.Tutorial;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public abstract class TutorialStep : RAEObject {

	// Public members.
	public bool running;
	/// <summary>
	/// Set by End(bool); when true the manager skips OnEnd.
	/// </summary>
	public bool immediateEnd;

	// Private members.
	TutorialManager _manager;
	/// <summary>
	/// Stays null until the first AddDependency call; null means the step has no prerequisites.
	/// </summary>
	List<int> dependencies;

	// Initializer.
	protected TutorialStep() {
	}

	// Direct references.
	protected WorldState worldState => this.stateManager.worldState;
	protected UIState uiState => this.stateManager.uiState;
	protected MainController main => this._manager.mainController;
	protected RootUIController rootController => this._manager.rootController;
	protected RootUIContainer rootUI => this._manager.rootUI;
	protected PopupContainer popup => this._manager.mainManager._uiManager.popup;
	protected HexMapContainer mapContainer => this._manager.mapContainer;

	public string TutorialName => $"tutorial-v1-{this.Name()}";

	public string Name() => this.GetType().Name;

	public void _Inject(TutorialManager tutorialManager) {
		this._manager = tutorialManager;
	}

	// Abstract functions.
	public abstract int ID();
	public virtual void DefineDependencies() { }
	public void AddDependency(int dependency) {
		if (this.dependencies == null) {
			this.dependencies = new List<int>();
		}
		this.dependencies.Add(dependency);
	}
	public void AddDependencies(params int[] d) {
		foreach (int item in d) {
			this.AddDependency(item);
		}
	}
	/// <summary>
	/// True only if every dependency ID is in the flags, e.g. dependencies {1} with flags {0} gives
	/// false.
	/// </summary>
	public bool DependenciesComplete(List<int> tutorialFlags) {
		if (this.dependencies == null) {
			return true;
		}
		foreach (int dependency in this.dependencies) {
			if (!tutorialFlags.Contains(dependency)) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// The default registers nothing, so such steps start only through ASAP polling or the pending
	/// queue.
	/// </summary>
	public virtual void SetupListeners(Action<TutorialStep> start) { }

	public virtual bool IsASAP() { return false; }
	public virtual bool CanExecute() { return true; }

	public abstract void OnStart();
	public abstract void OnEnd();

	// Helper functions per step.
	// Marks this step as completed.
	protected void End() => this.End(false);
	/// <summary>
	/// Stores the flag before the manager reads it in __EndStep; End() passes false so OnEnd runs.
	/// </summary>
	protected void End(bool immediateEnd) {
		this.immediateEnd = immediateEnd;
		this._manager._EndStep();
	}
	// Marks this step as failed (will try again).
	protected void Fail() => this._manager._FailStep();

	// Advisor helper functions.
	protected void ShowAdvisorText(bool singleUse, string text, Action okCallback = null, float minx = 0, float maxx = 0, float miny = 0, float maxy = 0) =>
		this._manager.advisor.ShowWithText(singleUse, text, okCallback, minx, maxx, miny, maxy);
	protected void ShowAdvisorText(bool singleUse, string text, string buttonText, Action okCallback = null) =>
		this._manager.advisor.ShowWithText(singleUse, text, buttonText, okCallback);
	protected void HideAdvisor() => this._manager.advisor.Hide();
	protected void AdvisorToFront(bool topIgnoreHeader = false) {
		this._manager.advisor.ToFront();
		if (topIgnoreHeader) {
			this._manager.advisor.PlaceTop(true);
		}
	}
	protected void AdvisorToBack() => this._manager.advisor.ToBack();

	// Polling for safe execution.
	public void WaitForNoPopupOrLock<X>(Action callback, float delay = 0) where X : RootUIController
		=> MainManager.instance.StartCoroutine(this._WaitForNoPopupOrLock<X>(callback, delay));

	/// <summary>
	/// Waits the optional delay, then checks each frame until there is no screen lock, no popup in
	/// either container and the root controller is an X, and then runs the callback once.
	/// </summary>
	IEnumerator _WaitForNoPopupOrLock<X>(Action callback, float delay) where X : RootUIController {
		if (delay != 0) {
			yield return new UnityEngine.WaitForSeconds(delay);
		}
		while ((uiManager.screenLock || uiManager.popup.showingPopup || uiManager.foregroundPopup.showingPopup) || !(rootController is X)) {
			yield return null;
		}
		callback();
	}
}
