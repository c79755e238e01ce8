/*
 * Owns the active RootUIController and moves the app between display modes. Each switch follows
 * the same order: return if transitionLock is set, call OnEnd on the current controller, build the
 * new one, inject this, rootUI and mapContainer, call OnStart, pass the controller to the
 * tutorial, and report the mode change to the map container. The remaining methods forward
 * advisor, settings and footer calls to the root UI. On every player reset the tutorial and
 * notifications are rebuilt and onboarding or normal mode is chosen from whether the player has a
 * settlement.
 */
using System;
using UnityEngine;
using RAE.Models;
using RAE.Utils;
using RAE.Data.ModelData;
using RAE.Notifications;

public class MainController : RAEObject {
  public bool isInTutorial {
    get { return tutorial.isInTutorial; }
  }
  public string currentTutorial {
    get { return tutorial.tutorialName; }
  }

  public DisplayMode mode { get; private set; }

  public bool screenLock {
    // Reads rootController directly; the constructor sets it through HandleResetPlayer before
    // callers can use this.
    get { return rootController.screenLock || transitionLock; }
  }

  private TutorialManager tutorial;

  private HexMapContainer mapContainer;
  private RootUIContainer rootUI;
  private RootUIController rootController;
  private Notifier notifier;
  private bool transitionLock;

  public MainController(HexMapContainer mapContainer) {
    this.mapContainer = mapContainer;
    this.rootUI = new RootUIContainer(uiManager.uiGO);
    
    // rootController is still null here; each switch later hands the tutorial the current
    // controller through _Inject.
    this.tutorial = new TutorialManager(this, rootUI, rootController, rootUI.advisorController, mapContainer);

    // add game listener
    stateManager.onResetPlayer += HandleResetPlayer;
    // Run once directly so the first mode is set during construction; the subscription above
    // covers later resets.
    HandleResetPlayer();
    transitionLock = true;
    transitionLock = false;
  }

  public void AdvisorToFront() {
    rootUI.AdvisorToFront();
  }

  // switchers
  public void SwitchMode<X>() where X : RootUIController, new() {
    // The is X check also matches subclasses of X, so switching to a base type while a derived
    // controller is active does nothing.
    if (transitionLock) return;

    // Do nothing if it is already the same type
    if (rootController != null && rootController is X) return;

    // Set new display mode and tear down current
    if (rootController != null) {
      // The old controller is ended and dropped before the new one is built, so the two never run
      // OnStart/OnEnd interleaved.
      rootController.OnEnd();
      rootController = null;
    }

    // Set up new display mode
    rootController = new X();
    // Dependencies are injected before OnStart runs.
    rootController._Inject(this, rootUI, mapContainer);

    rootController.OnStart();

    // Keeps the tutorial pointed at whichever controller is now active.
    tutorial._Inject(rootController);
    SetDisplayMode(rootController.mode);
  }

  public void SwitchToOtherEmpire(string userId) {
    if (transitionLock) {
      return;
    }
    // This overload only logs a warning and never switches.
    UnityEngine.Debug.LogWarning("SwitchToOtherEmpire is OBSOLETE");
  }
  public void SwitchToOtherEmpire(PlayerModel player) {
    if (transitionLock) {
      return;
    }

    // Without empireHexes the other empire cannot be shown, so the switch is refused with an error
    // log.
    if(player != null && player.empireHexes==null){
      UnityEngine.Debug.LogError("[MainController] Failed to switch to other empire: player needs to have empireHexes to be presented");
      return;
    }

    // A null player or the current player's own id leaves the mode unchanged; the same-player
    // check compares otherPlayer with ==.
    if (player != null && player.userId != currentPlayer.userId) {
      if (rootController != null && rootController is OtherRootController && ((OtherRootController)rootController).otherPlayer == player) {
        // do nothing if it is already the same type
      } else {
        // set new display mode and tear down current
        if (rootController != null) {
          rootController.OnEnd();
          rootController = null;
        }
        // set up new display mode
        rootController = new OtherRootController(player);
        rootController._Inject(this, rootUI, mapContainer);
        rootController.OnStart();
        tutorial._Inject(rootController);
        SetDisplayMode(rootController.mode);
      }
    }
  }

  /// <summary>
  /// No same-mode check here: every call ends the current controller and starts a fresh
  /// RunRootController.
  /// </summary>
  public void SwitchToRunProcess(ExternalRunModel run) {
    if (transitionLock) {
      return;
    }

    // set new display mode and tear down current
    if (rootController != null) {
      rootController.OnEnd();
      rootController = null;
    }

    // set up new display mode
    rootController = new RunRootController(run);
    rootController._Inject(this, rootUI, mapContainer);
    rootController.OnStart();
    tutorial._Inject(rootController);
    SetDisplayMode(rootController.mode);
  }
  public void SwitchToRun(bool useBackup, bool useCountdown) {
    if (transitionLock) {
      return;
    }

    // set new display mode and tear down current
    if (rootController != null) {
      rootController.OnEnd();
      rootController = null;
    }

    // set up new display mode
    rootController = new RunRootController(null, useBackup, useCountdown);
    rootController._Inject(this, rootUI, mapContainer);
    rootController.OnStart();
    tutorial._Inject(rootController);
    SetDisplayMode(rootController.mode);
  }

  public void SwitchToRaidInspection(PlayerModel raider, RunSummaryModel raid) {
    if (transitionLock) {
      return;
    }

    // Only the same raid object is skipped; a different raid rebuilds the controller.
    if (rootController != null && rootController is InspectRaidRootController && ((InspectRaidRootController)rootController).raid == raid) {
      // do nothing if it is already the same type
    } else {
      // set new display mode and tear down current
      if (rootController != null) {
        rootController.OnEnd();
        rootController = null;
      }

      // set up new display mode
      rootController = new InspectRaidRootController(raider, raid);
      rootController._Inject(this, rootUI, mapContainer);
      rootController.OnStart();
      tutorial._Inject(rootController);
      SetDisplayMode(rootController.mode);
    }
  }

  public void SwitchToPlaceBuilding(PlaceBuildingDescriptor descriptor) {

    if (transitionLock) {
      return;
    }

    // While already placing a building, a new descriptor is ignored rather than replacing the
    // current one.
    if (rootController != null && rootController is PlaceBuildingRootController) {
        // do nothing if it is already the same type
    } else {
      // set new display mode and tear down current
      if (rootController != null) {
        rootController.OnEnd();
        rootController = null;
      }

      // set up new display mode
      rootController = new PlaceBuildingRootController(descriptor);
      rootController._Inject(this, rootUI, mapContainer);
      rootController.OnStart();
      tutorial._Inject(rootController);
      SetDisplayMode(rootController.mode);
    }
  }

  private void SetDisplayMode(DisplayMode newMode) {
    // The old mode is captured before overwriting so the map container receives both ends of the
    // transition; on the first call it is the enum's default value.
    DisplayMode oldMode = mode;
    mode = newMode;
    mapContainer.SignalDisplayModeChange(oldMode, mode);
  }

  // fetch

  public bool IsFooterShown() {
    return rootUI.footerController.IsShown();
  }

  // modifiers

  public void ToggleSettings() {
    rootUI.ToggleSettings();
  }

  public void AdvisorMessage(bool singleUse, string advice) {
    if (!isInTutorial) {
      // Suppressed during tutorials; the callback closes the advisor once the message is done.
      rootUI.advisorController.ShowWithText(singleUse, advice, () => {
        rootUI.advisorController.Hide();
      }, 0, 0, 0, 0);
    }
  }

  public void AdvisorMessage(string advice, Action onDone) {
    if (!isInTutorial) {
      rootUI.advisorController.ShowWithText(true, advice, onDone, 0, 0, 0, 0);
    }
  }

  public void HideAdvisor() {
    rootUI.advisorController.Hide();
  }

  public bool IsAdvisorVisible() {
    return rootUI.IsAdvisorVisible();
  }

  private void HandleResetPlayer() {
    PlayerModel playerLoaded = stateManager.worldState.currentPlayer;
    this.tutorial.Initialize();

    // A new Notifier replaces the previous one on each reset.
    this.notifier = new Notifier(this.notificationManager);
    this.notifier.PrepareNotifications();

    // SwitchMode returns early for the same controller type, so a reset that stays in normal or
    // onboarding mode keeps the existing controller.
    if (!playerLoaded.HasSettlement()) {
      SwitchMode<OnboardingRootController>();
    } else {
      SwitchMode<NormalRootController>();
    }

    // The coin rank is refreshed after the mode switch, using the reset player's economy state.
    rootUI.UpdateCoinRank(stateManager.worldState.economy.reactCoinRank.Value);
  }
}
