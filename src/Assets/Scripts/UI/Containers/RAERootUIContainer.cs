/*
 * Builds and owns the persistent UI layer under a root object. The constructor creates the
 * gradients, three header variants, notifications, advisor, hex inspector and footer once, and the
 * Show methods switch which are visible. Each header switch hides the other headers and tells the
 * advisor whether a header is present. The onboarding button and run countdown are created on
 * demand and destroyed when dismissed. Coin-rank changes store the rank, rebase the number display
 * and coin sprite, then refresh the header and footer.
 */
using System;
using UnityEngine;
using MapMarkers;
using PRISAREN.API;
using RAE.ServerTime;

public class RootUIContainer : RAEObject {
  private GameObject rootGO;

  private TopNotificationController notificationController;
  private BorderGradientController borderGradientController;
  private HeaderController headerController;
  private RunHeaderController runHeaderController;
  private OtherEmpireHeaderController otherEmpireHeaderController;
  private PlaceBuildingController onBoardingController;

  private GameObject arrows4;

  private RaidInspectionView raidInspectionView;

  private GradientView topGradientView;
  private GradientView bottomGradientView;
  private BorderGradientView borderGradientView;

  private RunCountdownView runCountdownView;

  /// <summary>
  /// Stays at -1 until the first call to _SetCoinRank.
  /// </summary>
  public int currentDisplayedCoinRank = -1;

  public RootUIContainer(GameObject rootGO) {
    this.rootGO = rootGO;
    GameObject top = GameObject.Instantiate(store.topGradient);
    top.transform.SetParent(rootGO.transform, false);
    // The bottom gradient is also moved first later, so afterwards it is the first child and the
    // top gradient the second. Both are drawn beneath every later sibling.
    top.transform.SetAsFirstSibling();
    topGradientView = top.GetComponent<GradientView>();
    topGradientView.Initialize();

    GameObject border = GameObject.Instantiate(store.borderGradient);
    border.transform.SetParent(rootGO.transform, false);
    borderGradientView = border.GetComponent<BorderGradientView>();
    borderGradientView.Initialize();
    borderGradientController = new BorderGradientController(borderGradientView);

    GameObject bottom = GameObject.Instantiate(store.bottomGradient);
    bottom.transform.SetParent(rootGO.transform, false);
    bottom.transform.SetAsFirstSibling();
    bottomGradientView = bottom.GetComponent<GradientView>();
    bottomGradientView.Initialize();

    headerController = new HeaderController(rootGO);
    // All headers start hidden; a Show method later picks one.
    headerController.Hide();
    runHeaderController = new RunHeaderController(rootGO);
    runHeaderController.Hide();
    otherEmpireHeaderController = new OtherEmpireHeaderController(rootGO);
    otherEmpireHeaderController.Hide();
    notificationController = new TopNotificationController(rootGO);

    // The advisor gets a sibling index two below the notification object's, so
    // notificationController must be built first.
    advisorController = new AdvisorController(rootGO, notificationController.GameObjectSiblingIndex() - 2);
    advisorController.Hide();
    advisorController.ToBack();

    hexInspectorController = new HexInspectorController(rootGO);
    footerController = new FooterController(rootGO);
    // The footer starts hidden without animation.
    footerController.Hide(animate: false);
  }

  public HexInspectorController hexInspectorController { get; private set; }
  public FooterController footerController { get; private set; }

  public AdvisorController advisorController { get; private set; }

  public bool IsHeaderVisible() {
    // Only the run and other-empire headers count here; the header shown by ShowNormalHeader does
    // not make this true.
    return (runHeaderController!=null && runHeaderController.IsVisible()) || (otherEmpireHeaderController!=null && otherEmpireHeaderController.IsVisible());
  }

  public void ForbidCancelRunInFooter() {
    footerController.DisableRunCancel();
  }

  public bool IsAdvisorVisible() {
    return advisorController.IsVisible();
  }

  public void AdvisorToFront() {
    advisorController.ToFront();
  }

  public void AdvisorToBack() {
    advisorController.ToBack();
  }

  public void ShowNoRaidInspectionUI() {
    // Does nothing when there is no view; otherwise the view's listeners are cleared before its
    // object is destroyed.
    if (raidInspectionView != null) {
      raidInspectionView.ClearListeners();
      UnityEngine.Object.Destroy(raidInspectionView.gameObject);
    }
  }

  // header

  public void ToggleSettings() {
    footerController.Toggle();
  }

  public void ShowNormalHeader() {
    headerController.Show();
    runHeaderController.Hide();
    otherEmpireHeaderController.Hide();
    advisorController.SignalHeaderPresence();
    // Only this method and ShowNoHeader clear the top gradient; the run and other-empire switches
    // leave it unchanged.
    topGradientView.Clear(animate: true);
  }

  public void ShowRunHeader() {
    headerController.Hide();
    runHeaderController.Show();
    otherEmpireHeaderController.Hide();
    advisorController.SignalHeaderPresence();
  }

  public void ShowOtherEmpireHeader(PlayerModel player) {
    headerController.Hide();
    runHeaderController.Hide();
    // Setup runs before Show, so the header appears with this player's data.
    otherEmpireHeaderController.Setup(player);
    otherEmpireHeaderController.Show();
    advisorController.SignalHeaderPresence();
  }

  public void ShowNoHeader() {
    headerController.Hide();
    runHeaderController.Hide();
    otherEmpireHeaderController.Hide();
    advisorController.SignalHeaderAbsence();
    topGradientView.Clear(animate: true);
  }

  // footer

  public void ShowNormalFooter() {
    footerController.Show(true, DisplayMode.NORMAL);
  }

  public void ShowRunFooter(bool raid) {
    footerController.Show(true, DisplayMode.RUN);
  }

  public void ShowOtherEmpireFooter() {
    footerController.Show(true, DisplayMode.OTHER_EMPIRE);
  }

  public void ShowNoFooter() {
    footerController.Hide(true);
  }

  public void ShowPlaceBuildingButton(PlaceBuildingDescriptor descriptor) {
    // A button is created only once. While one exists, later descriptors are ignored until
    // ShowNoOnboarding destroys it.
    if (onBoardingController == null) {
      onBoardingController = new PlaceBuildingController(rootGO, descriptor);
    }
  }

  public void ShowNoOnboarding() {
    if (onBoardingController != null) {
      // The controller is destroyed and then set to null, so a later ShowPlaceBuildingButton can
      // create a new one.
      onBoardingController.Destroy();
      onBoardingController = null;
    }
  }

  public void ShowOtherEmpireGradient() {
    topGradientView.SetRaidColor(animate: true);
  }

  public void ShowNormalGradient() {
    topGradientView.SetNormalColor(animate: true);
    bottomGradientView.Clear(animate: true);
  }

  public void ClearGradient() {
    topGradientView.Clear(animate: true);
    bottomGradientView.Clear(animate: true);
  }

  public void ShowOnboardingGradient() {
    bottomGradientView.SetNormalColor(animate: true);
  }

  public void ShowNoOnboardingGradient() {
    bottomGradientView.Clear(animate: true);
  }

  public void ShowRunCountdown(Action onDone = null) {
   // Calls made while a countdown is running are ignored, and their onDone is never invoked.
   if ( runCountdownView == null) {
     GameObject runCountdown = GameObject.Instantiate(store.runCountdown);
     runCountdown.transform.SetParent(rootGO.transform, false);
     runCountdownView = runCountdown.GetComponent<RunCountdownView>();

     runCountdownView.StartCountdown(() => {
       // The field is cleared before onDone runs, so onDone can start a new countdown.
       if (runCountdownView != null) {
         UnityEngine.Object.Destroy (runCountdown);
         runCountdownView = null;
         if (onDone != null)
           onDone();
       }
     });
   }
  }

  /// <summary>
  /// Null checks let this run even if a controller is absent.
  /// </summary>
  private void UpdateHeaderAndFooterCoinRank() {
    if (headerController != null) {
      headerController.UpdateCoinRank();
    }

    if (footerController != null) {
      footerController.UpdateCoinRank();
    }
  }

  public void InitializeCoinRank(int coinRank) {
    _SetCoinRank(coinRank);
    UpdateHeaderAndFooterCoinRank();
  }

  public void UpdateCoinRank(int coinRank) {
    _SetCoinRank(coinRank);
    UpdateHeaderAndFooterCoinRank();
  }

  /// <summary>
  /// Stores the rank, rebases BigInteger on the economy's base coin value for that rank, then
  /// reinitializes the coin image without reset and sets its sprite. Both public callers then
  /// refresh the header and footer.
  /// </summary>
  public void _SetCoinRank(int coinRank)
  {
    currentDisplayedCoinRank = coinRank;
    BigInteger.UpdateBaseValue(Economy.GetBaseCoinValue(coinRank));
    
    CoinImage.Initialize (reset: false);
    CoinImage.UpdateSprite (coinRank);
  }
}
