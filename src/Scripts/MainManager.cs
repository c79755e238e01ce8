/*
 * Bootstraps the app through one persistent object. Awake sets global flags from inspector fields,
 * configures frame rate, UI scaling and static helpers, and then waits for Firebase before it
 * builds the managers. Managers are initialized one at a time: InitNext starts one, that manager's
 * callback clears isInitializingAManager, and the next Update advances the index, so an Init may
 * finish across several frames. Once every manager is done, StartGame reports player stats and
 * positions the map, onReady listeners fire once, and Update then ticks every manager each frame.
 * Pause and quit save state to cache.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using PRISAREN.API;

public class MainManager : MonoBehaviour {

  /// <summary>
  /// Set by the first Awake. The static accessors below read through it, so they throw if used
  /// before Awake runs.
  /// </summary>
  public static MainManager instance;
  
  // public references
  public FacebookManager _facebookManager;
  public LocationManager _locationManager;
  public UIManager _uiManager;
  public StateManager _stateManager;
  public AudioManager _audioManager;
  public ClockManager _clockManager;
  public NotificationManager _notificationManager;
  public WatchManager _watchManager;
  public IAPManager _iapManager;
  public OSMManager _osmManager;
  public ShareManager _shareManager;

  /// <summary>
  /// These stay null until Initialize constructs the managers after Firebase is ready.
  /// </summary>
  public static FacebookManager facebookManager { get { return instance._facebookManager; } }
  public static LocationManager locationManager { get { return instance._locationManager; } }
  public static UIManager uiManager { get { return instance._uiManager; } }
  public static StateManager stateManager { get { return instance._stateManager; } }
  public static AudioManager audioManager { get { return instance._audioManager; } }
  public static ClockManager clockManager { get { return instance._clockManager; } }
  public static NotificationManager notificationManager { get { return instance._notificationManager; } }
  public static WatchManager watchManager { get { return instance._watchManager; } }
  public static IAPManager iapManager { get { return instance._iapManager; } }
  public static OSMManager osmManager { get { return instance._osmManager; } }
  public static ShareManager shareManager { get { return instance._shareManager; } }

  /// <summary>
  /// Ordered list used only during startup, indexed by currentInitializingManager. It is set to
  /// null once all managers are initialized.
  /// </summary>
  private BaseManager[] managers;
  /// <summary>
  /// Created in StartGame and ticked in Update after that.
  /// </summary>
  private LocationTester locationTester;
  private bool _isReady = false;

  public bool isReady {
    get {
      return _isReady;
    }
  }

  /// <summary>
  /// Cleared after it fires once, so later subscribers must go through OnReadyListener.
  /// </summary>
  public event System.Action onReady;
  /// <summary>
  /// Stays false until Initialize has filled managers, so Update cannot advance the index into a
  /// null array while Firebase is still starting.
  /// </summary>
  private bool _isReadyToInitialize;
  /// <summary>
  /// True while the current manager's Init has not called back; Update waits for it to clear.
  /// </summary>
  private bool isInitializingAManager;
  /// <summary>
  /// Starts at 0 and is only advanced by Update after a manager reports completion.
  /// </summary>
  private int currentInitializingManager;

  [HideInInspector]
  public string lastManagerInitialized;

  [NaughtyAttributes.Button("Log out")]
  void DebugLogOut() {
    // Repeats the flag setup from Awake because the button can be pressed when Awake has not run.
    Consts.DEBUG = BuildType == BuildType.DEBUG;
    Consts.INTERNAL = BuildType == BuildType.INTERNAL;
    if (instance == null) instance = this;
    // Differs from the Clear cache button only in the second argument to ClearCache.
    LocalSave.save.ClearCache(true, false);
    Debug.Log("[MainManager] Logged out");
  }

  [NaughtyAttributes.Button("Clear cache")]
  void DebugClearCache() {
    Consts.DEBUG = BuildType == BuildType.DEBUG;
    Consts.INTERNAL = BuildType == BuildType.INTERNAL;
    if (instance == null) instance = this;
    LocalSave.save.ClearCache(true, true);
    Debug.Log("[MainManager] Cache cleared");
  }

  void Awake () {
    // A second MainManager, for example one in a reloaded scene, destroys itself and returns
    // before it can overwrite instance or the global flags.
    if (instance != null) {
      Debug.LogError("Trying to create a MainManager when their is already one");
      Destroy(gameObject);
      return;
    }
    instance = this;

    DontDestroyOnLoad(this.gameObject);

    Consts.DEBUG = BuildType == BuildType.DEBUG;
    Consts.INTERNAL = BuildType == BuildType.INTERNAL;
    // Quick mode and the API stub only take effect in DEBUG builds.
    Consts.SPEED_DEBUG = Consts.DEBUG && QuickMode;
    Consts.USE_IAP = UseIAP;
    if (Consts.DEBUG && serverLess) {
      Consts.USE_API_STUB = true;
    }

    Debug.Log("[MainManager] Initialization start");

    WatchConnector.Initialize();

    Application.targetFrameRate = 60;
    UnityEngine.Screen.sleepTimeout = SleepTimeout.NeverSleep;

    var uiGo = GameObject.Find("UI");
    // Requires a scene object named "UI" that has a CanvasScaler; otherwise this line throws and
    // startup stops.
    var canvasScaler = uiGo.GetComponent<CanvasScaler>();
    canvasScaler.referenceResolution = new Vector2(800, 600);

    this.GetComponent<PrefabStore>().Initialize();
    gameDesign.Initialize();

    CoinImage.Initialize(true);
    HexGridMath.Initialize();

    ConnectivityTester.Start();

    // Manager construction is deferred until Firebase's init callback runs.
    FirebaseInitializer.Init(Initialize);
  }

  void Initialize() {
    _clockManager = new ClockManager();
    _notificationManager = new NotificationManager();
    _stateManager = new StateManager();
    _facebookManager = new FacebookManager();
    _locationManager = new LocationManager();
    _audioManager = new AudioManager();
    _uiManager = new UIManager();
    _watchManager = new WatchManager();
    _iapManager = new IAPManager();
    _osmManager = new OSMManager();
    _shareManager = new ShareManager();

    // Initialization order, which differs from both the construction order and the Update order.
    managers = new BaseManager[] {
      _clockManager, _locationManager,
      _notificationManager, _stateManager, _iapManager,
      _facebookManager, _audioManager, _uiManager, _watchManager, _osmManager,
      _shareManager
    };

    _isReadyToInitialize = true;
    // Starts index 0 directly; every later manager is started from Update.
    InitNext();
  }

  void InitNext() {
    // Copied to a local so the completion lambda names the manager it started, even after the
    // field has moved on.
    var ind = currentInitializingManager;
    if (ind < managers.Length) {
      isInitializingAManager = true;
      managers[ind].Init(() => {
        lastManagerInitialized = managers[ind].GetType().Name;
        isInitializingAManager = false;
      });
    } else {
      // Runs before _isReady is set and before onReady fires.
      StartGame();

      managers = null;
      _isReady = true;
      if (onReady != null) {
        onReady();
      }
      // Clearing the event ensures each listener runs once. Any later OnReadyListener call runs
      // its listener immediately.
      onReady = null;
      Debug.Log("[MainManager] Initialization finished");
    }
  }

  void Update () {
    if (_isReady) {
      _facebookManager.Update();
      _locationManager.Update();
      _stateManager.Update();
      _uiManager.Update();
      _audioManager.Update();
      _clockManager.Update();
      _notificationManager.Update();
      _watchManager.Update();
      _iapManager.Update();
      _osmManager.Update();
      _shareManager.Update();

      // DEBUG only: Shift+A toggles the current player's tester flag.
      if (Consts.DEBUG && _stateManager.currentPlayer != null) {
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.A)) {
          _stateManager.currentPlayer.tester = !_stateManager.currentPlayer.tester;
        }
      }

      if (locationTester != null) {
        locationTester.Update();
      }
    } else if (!isInitializingAManager && _isReadyToInitialize) {
      // Advances at most one manager per frame. With 11 managers that all complete synchronously,
      // the last one starts on the tenth Update and StartGame runs on the eleventh.
      currentInitializingManager++;
      InitNext();
    }
  }

  /// <summary>
  /// Runs the listener immediately if startup has finished; otherwise it is queued until InitNext
  /// fires onReady.
  /// </summary>
  public void OnReadyListener(System.Action listener) {
    if (_isReady) {
      listener();
    } else {
      onReady += listener;
    }
  }

  void OnApplicationQuit() {
    // close economy and save state
    if (_isReady) {
      // Economy may be null, so it is signalled only when present, before the state is saved.
      if (stateManager.worldState.economy != null) {
        stateManager.worldState.economy.SignalClose();
      }
      stateManager.SaveToCache();

      locationManager.StopBackgroundQuery();
    }
  }
  void OnApplicationPause(bool pauseStatus) {
    // close economy and save state
    if (pauseStatus) {
      if (isReady && stateManager.worldState.economy != null) {
        stateManager.worldState.economy.SignalClose();
      }
      if (isReady) {
        stateManager.SaveToCache();
      }
      if (_locationManager != null) {
        _locationManager.HandlePause();
      }
      // Ends the analytics session with whether a run happened, then resets the flag so the next
      // session starts at false.
      Analytics.TrackEnd("session", new Dictionary<string, object>() { { "run-occurred", RunState.runOccurred } });
      RunState.runOccurred = false;
    } else {
      if (_locationManager != null) {
        _locationManager.HandleUnpause();
      }
      Analytics.TrackStart("session");
    }
  }

  public void Quit() {
    Application.Quit();
  }

  public void UnityMessageReceived(string message) {
    
    // 19 is the length of the "message from watch:" prefix; only the text after it is forwarded,
    // so "message from watch:ping" passes "ping".
    if (message.Length >= 19 && message.Substring(0, 19) == "message from watch:") {
      watchManager.MessageReceived(message.Substring(19));
    }
    
  }

  private void StartGame() {

    var economy = stateManager.worldState.economy;
    var player = stateManager.currentPlayer;

    // Sums structureCount over all structures. The Workers value sent is the length of the string
    // ToNumberString produces for that total, not the total itself.
    var totalWorkers = economy.GetStructures().Select(s => s.structureCount).Aggregate((a, b) => a + b);
    Analytics.Track("Player_State", new Dictionary<string, object> {
      { "Workers", totalWorkers.ToNumberString().Length },
      { "Automators", economy.GetStructures().Select(structure => structure.hasManager ? 1 : 0).Sum() },
      { "Upgrades", economy.upgrades.Count },
      { "Control_Points", player.empireHexes.Select(playerHex => playerHex.CP).Sum() },
      { "Hexes_Controlled", player.empireHexes.Count }
    });

    // With location off, the GPS popup is shown and willClose is set; the location tester is still
    // created either way.
    if (locationManager.isLocationEnabled) {
      uiManager.CenterOnLatLon(locationManager.lat, locationManager.lon, false);
    } else {
      LocationTester.signaledLocationIsOff = true;
      willClose = true;
      GenericPopupView.ShowGPSDisabledPopup();
    }

    locationTester = new LocationTester(HandleNoLocation, locationManager);
    
    uiManager.EnableHexFetching();

    // In DEBUG the pre-game screen is removed at once and false is passed; otherwise it is removed
    // after 0.5 seconds with true.
    clockManager.DoAfterDelay(Consts.DEBUG ? 0 : 0.5f, () => {
      uiManager.RemovePreGameScreen(!Consts.DEBUG);
    });
  }

  [Header("Game design")]
  public GameDesign gameDesign;

  [Header(Consts.versionString)]
  public BuildType BuildType;
  public bool UseIAP;
  public bool QuickMode;
  public bool serverLess;

  #region Tech support
  [Header("Tech support")]
  public bool useMasterLogin;
  public int simulatedRunCount;
  public string masterPassword;
  public string userEmail;

  #endregion

  #region Saves
  [Header("Saves")]
  public bool useSave;
  public string saveName;
  public bool overwriteSave;
  #endregion

  #region Tutorial
  [Header("Tutorial")]
  public bool clearFlags;
  public bool skipTutorial;
  #endregion

  #region Location emulation
  [Header("Location emulation")]
  public bool simulateLackOfLocation;
  public PathInfo currentPath;
  public float simulatedRunSpeed;
  #endregion

  /// <summary>
  /// Set whenever the GPS-disabled popup is shown.
  /// </summary>
  [HideInInspector]
  public bool willClose;

  private void HandleNoLocation()
  {
    willClose = true;
    GenericPopupView.ShowGPSDisabledPopup();
  }

  public static bool isFirstOpen;
}
