/*
 * Root controller for the INSPECT_RAID mode. It stores the inspected player and run summary. On
 * start it switches the map to the run view, hides the header, footer and onboarding, and tints
 * the gradient; on end it removes the raid inspection UI. It handles no screens.
 */
using MonoBehaviourExtension;
using RAE.Models;

public class InspectRaidRootController : RootUIController {
  public PlayerModel otherPlayer { get; private set; }
  public RunSummaryModel raid { get; private set; }

  protected RunMapController map {
    // Because of the as cast, this is null when the map container's controller is not a
    // RunMapController.
    get { return mapContainer.controller as RunMapController; }
  }

  public InspectRaidRootController(PlayerModel otherPlayer, RunSummaryModel raid) {
    this.otherPlayer = otherPlayer;
    this.raid = raid;
  }

  public override DisplayMode mode {
    get { return DisplayMode.INSPECT_RAID; }
  }

  public override void OnStart() {
    base.OnStart();

    mapContainer.SwitchToRun();
    rootUI.ShowNoFooter();
    rootUI.ShowNoHeader();
    rootUI.ShowNoOnboarding();
    rootUI.ShowOtherEmpireGradient();

    UnityEngine.Debug.LogError("No longer maintained");
  }

  public override void OnEnd() {
    base.OnEnd();

    rootUI.ShowNoRaidInspectionUI();
  }

  public override void ExecuteScreen(Screen screen) {}
  public override void CancelScreen(Screen screen) {}
}
