/*
 * Runs the tutorial: it loads step objects from a step list, lets at most one step be current at a
 * time, and queues other eligible steps until the current one ends. Initialize resets all state
 * and starts a coroutine that offers ASAP steps a chance to start once per second. Steps report
 * back through _EndStep or _FailStep. Success records the step ID in the player's tutorialFlags
 * and drops the step. Failure re-arms its listeners so it can be tried again.
 */
using PRISAREN.Tutorial;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TutorialManager : RAEObject {

	// Public members.
	public MainController mainController { get; private set; }
	public RootUIContainer rootUI { get; private set; }
	public RootUIController rootController { get; private set; }
	public AdvisorController advisor { get; private set; }
	public HexMapContainer mapContainer { get; private set; }
	public static TutorialManager _instance;

	/// <summary>
	/// Reports "None" while no step is current.
	/// </summary>
	public string tutorialName { get { return currentStep == null ? "None" : this.currentStep.Name(); } }
	public List<string> upcomingTutorials {
		get {
			// Completed steps are removed from steps on success, so this lists steps that are
			// neither done nor running.
			return this.steps.FindAll(t => !t.running).ConvertAll(t => t.Name());
		}
	}
	public List<string> pendingTutorials => this.pendingSteps.ConvertAll(t => t.Name());
	public bool isInTutorial => this.currentStep != null;

	// Private members.
	ITutorialStepList tutorialStepList;
	TutorialStep currentStep;
	List<TutorialStep> steps;
	List<TutorialStep> pendingSteps;
	/// <summary>
	/// Keeps the polling coroutine so a second Initialize can stop the old loop before starting a
	/// new one, leaving only one loop.
	/// </summary>
	IEnumerator tryASAPSteps;
	/// <summary>
	/// True while TryASAPSteps is iterating steps; ending a step then is deferred to end of frame
	/// because a successful end removes from steps, which would break that foreach.
	/// </summary>
	bool checkingASAP;

	// Initializer.
	public TutorialManager(MainController mainController, RootUIContainer rootUI, RootUIController rootController, AdvisorController advisor, HexMapContainer mapContainer) {
		// The static instance points to the most recently constructed manager.
		_instance = this;

		this.mainController = mainController;
		this.rootUI = rootUI;
		this.rootController = rootController;
		this.advisor = advisor;
		this.mapContainer = mapContainer;
	}

	public void _Inject(RootUIController rootController) {
		this.rootController = rootController;
	}

	public void Initialize() {
		if (tryASAPSteps != null) {
			StopCoroutine(tryASAPSteps);
		}
		// A step still running is closed without recording its flag, so it can run again after the
		// reset.
		if (currentStep != null) {
			currentStep.running = false;
			currentStep.OnEnd();
		}

		tutorialStepList = new TutorialList();
		currentStep = null;
		pendingSteps = new List<TutorialStep>();
		steps = new List<TutorialStep>();

		// Level 1 loads the Level0 and Level1 lists.
		HandleLevelChange(1);
		tryASAPSteps = TryASAPSteps();
		StartCoroutine(tryASAPSteps);
	}

	/// <summary>
	/// Adds every list from Level0 up to the given level, e.g. level 3 adds Level0, Level1, Level2
	/// and Level3.
	/// </summary>
	void HandleLevelChange(int level) {
		AddTutorialSteps(this.tutorialStepList.Level0());

		if (level > 0) AddTutorialSteps(this.tutorialStepList.Level1());
		if (level > 1) AddTutorialSteps(this.tutorialStepList.Level2());
		if (level > 2) AddTutorialSteps(this.tutorialStepList.Level3());
		if (level > 3) AddTutorialSteps(this.tutorialStepList.Level4());
		if (level > 4) AddTutorialSteps(this.tutorialStepList.Level5());
		if (level > 5) AddTutorialSteps(this.tutorialStepList.Level6());
	}

	public void _EndStep() => this.EndStep();
	public void _FailStep() => this.FailStep();

	void AddTutorialSteps(IEnumerable<TutorialStep> tutorialSteps) {
		foreach (TutorialStep step in tutorialSteps) {
			// Steps already completed by this player are never registered, so they get no
			// listeners and are never polled.
			if (currentPlayer.flags.tutorialFlags.Contains(step.ID()))
				continue;

			this.steps.Add(step);
			step._Inject(this);
			step.DefineDependencies();
			step.SetupListeners(this.TryStartStep);
		}
	}

	/// <summary>
	/// Starts a step only if a player exists, its dependencies are flagged, it can execute, it is
	/// not running and it is not already completed. If another step is current, the step is queued
	/// once in pendingSteps; otherwise it is taken out of the queue and becomes current.
	/// </summary>
	void TryStartStep(TutorialStep step) {
		if ((currentPlayer != null)
			&& step.DependenciesComplete(currentPlayer.flags.tutorialFlags)
			&& step.CanExecute()
			&& !step.running
			&& !currentPlayer.flags.tutorialFlags.Contains(step.ID())
		) {
			if (this.isInTutorial) {
				if (!this.pendingSteps.Contains(step)) {
					this.pendingSteps.Add(step);
				}
			}
			else {
				this.pendingSteps.Remove(step);
				this.currentStep = step;
				this.currentStep.running = true;
				step.OnStart();
			}
		}
	}

	void EndStep() {
		if (this.checkingASAP) {
			EndOfFrame(() => this.__EndStep(true));
		}
		else {
			this.__EndStep(true);
		}
	}
	void FailStep() {
		if (this.checkingASAP) {
			EndOfFrame(() => this.__EndStep(false));
		}
		else {
			this.__EndStep(false);
		}
	}
	/// <summary>
	/// End handling: OnEnd is skipped when the step ended with immediateEnd. Success flags the ID
	/// and drops the step. Failure keeps it in steps with listeners re-armed and running cleared,
	/// so polling or its listeners can start it later.
	/// </summary>
	void __EndStep(bool success) {
		if (!this.isInTutorial) {
			return;
		}

		if (!this.currentStep.immediateEnd) {
			this.currentStep.OnEnd();
		}

		int id = this.currentStep.ID();
		if (success) {
			currentPlayer.flags.tutorialFlags.Add(id);
			this.steps.Remove(this.currentStep);
		}
		else {
			this.currentStep.SetupListeners(this.TryStartStep);
			this.currentStep.running = false;
		}

		this.currentStep = null;
		if (this.pendingSteps.Count > 0) {
			// Works on a copy because TryStartStep changes pendingSteps. The first eligible entry
			// becomes current, and the rest are re-queued because isInTutorial is then true.
			List<TutorialStep> copy = new List<TutorialStep>(this.pendingSteps);
			this.pendingSteps.Clear();
			foreach (TutorialStep tutorialStep in copy) {
				this.TryStartStep(tutorialStep);
			}
		}
	}

	IEnumerator TryASAPSteps() {
		// Delay for one frame to make sure the game is initialized before starting any ASAP steps.
		yield return null;

		while (true) {
			this.checkingASAP = true;
			foreach (TutorialStep step in this.steps) {
				if (step.IsASAP() && !step.running) {
					this.TryStartStep(step);
				}
			}
			this.checkingASAP = false;
			yield return new UnityEngine.WaitForSeconds(1f);
		}
	}
}
