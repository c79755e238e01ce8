/*
 * Sets up and drives the game's UI layer. Init finds the UI, popup and pre-game objects in the
 * scene, wraps the popups in PopupContainer objects, and creates the HexMapContainer and the
 * MainController; almost every other member passes calls on to one of these. Update ticks the map
 * each frame and lets Escape close the topmost open element. The running camera shake and the
 * pre-game screen are kept in fields, so a shake started once can be ended later, and the screen
 * can be dimmed until it is removed.
 */
using System;
using System.Collections.Generic;
using EZCameraShake;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : BaseManager
{
    private const float CAMERA_SHAKE_FADE_IN = 1f;
    private const float CAMERA_SHAKE_FADE_OUT = 1f;

    private const float CAMERA_SHAKE_ROUGHNESS = 3.4f;
    private const float CAMERA_SHAKE_MAGNITUDE = 0.3f;

    private HexMapContainer map;
    private MainController main;
    private GameObject _uiGO;
    private RectTransform uiGOTransform; // cached because we use it alot
    private GameObject _popupGO;
    private GameObject _foregroundPopupGO;

    // Pre game screen.
    private GameObject _preGameScreen;

    // debug
    private int debugClickCount;

    /// <summary>
    /// Continuous shake from StartCameraShake; null while none is running.
    /// </summary>
    private CameraShakeInstance shake;

    // Popups
    public PopupContainer popup;
    public PopupContainer foregroundPopup;

    public GameObject uiGO
    {
        get { return _uiGO; }
    }

    public bool isInTutorial
    {
        get { return main.isInTutorial; }
    }

    public string currentTutorial
    {
        get { return main.currentTutorial; }
    }

    // DisplayMode
    public DisplayMode displayMode
    {
        get { return main.mode; }
    }

    public bool screenLock
    {
        // Reports locked while MainController does not exist, such as before Init completes or
        // after Init stopped early.
        get { return this.main == null || this.main.screenLock; }
    }

    // Calculations
    public float viewportPixelWidth
    {
        // sizeDelta of the UI RectTransform, which is valid only after Init has cached it.
        get { return uiGOTransform.sizeDelta.x; }
    }

    public float viewportPixelHeight
    {
        get { return uiGOTransform.sizeDelta.y; }
    }

    #region monobehaviour

    // run on start
    public override void Init(System.Action onInit)
    {
        ColorFactory.Initialize(GameDesign.design.graphicsDesign);

        _uiGO = GameObject.Find("UI");
        _popupGO = GameObject.Find("PopupContainer");
        _foregroundPopupGO = GameObject.Find("ForegroundPopupContainer");
        _preGameScreen = GameObject.Find("PreGameScreen");

        // Debug console on 10 clicks.
        var debugBtn = GameObject.Find("DebugCorner").GetComponent<Button>();
        // Counts taps on the debug corner. The tenth tap opens the debug console and resets the
        // count, so every further ten taps open it again.
        debugBtn.onClick.AddListener(() =>
        {
            debugClickCount++;
            if (debugClickCount == 10)
            {
                DebugConsoleView.instance.show = true;
                debugClickCount = 0;
            }
        });

        // gameObject required
        if (_uiGO == null)
        {
            // Each missing required object logs an error and returns, still calling onInit so the
            // caller is notified. In that case map, main and the popup containers are left unset.
            Debug.LogError("UI GO is missing!");
            onInit();
            return;
        }

        // popupContainerGO required
        if (_popupGO == null)
        {
            Debug.LogError("Popup container is missing!");
            onInit();
            return;
        }

        if (_preGameScreen == null) {
            Debug.LogError("Pre game screen is missing!");
            onInit();
            return;
        }

        // cache the transform
        uiGOTransform = _uiGO.GetComponent<RectTransform>();

        // Keeps the UI root alive across scene loads.
        DontDestroyOnLoad(_uiGO);

        // Get popup container
        popup = new PopupContainer(_popupGO);
        foregroundPopup = new PopupContainer(_foregroundPopupGO);

        // Get map container
        map = new HexMapContainer();

        // Get main container
        main = new MainController(map);

        // Move popup containers to end of canvas
        MovePopupsToForeground();

        // Moved last after the popups, so the pre-game screen is drawn above them.
        if (_preGameScreen != null) {
            _preGameScreen.transform.SetAsLastSibling();
        }

        // inited
        onInit();
    }

    /// <summary>
    /// Called every frame interval.
    /// </summary>
    public override void Update()
    {
        // The map is updated every frame, before input handling.
        map.Update();

        // escape
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Quit during the tutorial
            if (main.isInTutorial)
            {
                // Application.Quit does not end this method, so the checks below still run. Only
                // the hex deselection is skipped during the tutorial.
                Application.Quit();
            }

            // Each Escape press closes one thing, in priority order: a foreground popup, then a
            // normal popup, then the selected hex, then the settings footer. Only when none of
            // these applied does it quit through MainManager.
            bool popupHidden = foregroundPopup.TryHidePopup();
            if (!popupHidden)
            {
                popupHidden = popup.TryHidePopup();
            }

            if (!popupHidden && stateManager.uiState.selectedHex != null && !main.isInTutorial)
            {
                stateManager.uiState.DeselectHex();
                popupHidden = true;
            }

            if (!popupHidden && main.IsFooterShown())
            {
                main.ToggleSettings();
                popupHidden = true;
            }

            if (!popupHidden)
            {
                MainManager.instance.Quit();
            }
        }
    }

    #endregion

    #region Pages

    public void SwitchMode<X>() where X : RootUIController, new()
    {
        main.SwitchMode<X>();
    }

    public void SwitchToOtherEmpire(string userId)
    {
        main.SwitchToOtherEmpire(userId);
    }

    public void SwitchToOtherEmpire(PlayerModel player)
    {
        main.SwitchToOtherEmpire(player);
    }

    public void SwitchToRun(bool useBackup, bool useCountdown)
    {
        main.SwitchToRun(useBackup, useCountdown);
    }

    public void SwitchToPlaceBuilding(PlaceBuildingDescriptor descriptor)
    {
        main.SwitchToPlaceBuilding(descriptor);
    }

    public void ToggleSettings()
    {
        // Clears the hex selection before the settings toggle.
        stateManager.uiState.DeselectHex();
        main.ToggleSettings();
    }

    public void AdvisorMessage(string advice)
    {
        // Shown through MainController and then raised above other UI. The overload with onDone
        // passes the callback instead of the flag.
        main.AdvisorMessage(true, advice);
        main.AdvisorToFront();
    }

    public void AdvisorMessage(string advice, Action onDone)
    {
        main.AdvisorMessage(advice, onDone);
        main.AdvisorToFront();
    }

    public void HideAdvisor()
    {
        main.HideAdvisor();
    }

    public bool IsAdvisorVisible()
    {
        return main.IsAdvisorVisible();
    }

    #endregion

    #region HexContainer

    public void ShowMap()
    {
        map.Show();
    }

    public void HideMap()
    {
        map.Hide();
    }

    public void EnableHexFetching()
    {
        map.EnableHexFetching();
    }

    public void DisableHexFetching()
    {
        map.DisableHexFetching();
    }

    public Vector2 GetCurrentLatLon()
    {
        return map.GetCurrentLatLon();
    }

    /// <summary>
    /// Enables the player following on the map.
    /// </summary>
    public void CenterAndLockOnPlayer()
    {
        map.ActivatePlayerFollowing();
    }

    /// <summary>
    /// Centers on player's stronghold hex.
    /// </summary>
    public void CenterOnStronghold()
    {
        // Does nothing when the world state has no settlement hex.
        HexModel h = stateManager.worldState.GetSettlementHex();

        if (h != null)
        {
            uiManager.CenterOnHex(h);
        }
    }

    /// <summary>
    /// Centers on hex using hex coordinate.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    public void CenterOnHex(int x, int y, bool animated=true)
    {
        map.CenterOnHex(x, y, animated);
    }

    /// <summary>
    /// Centers on HexModel object.
    /// </summary>
    /// <param name="hex">The HexModel object.</param>
    public void CenterOnHex(HexModel hex, bool animated=true)
    {
        map.CenterOnHex(hex, animated);
    }

    /// <summary>
    /// Centers on lat lon coordinates.
    /// </summary>
    /// <param name="lat">The latitude.</param>
    /// <param name="lon">The longitude.</param>
    public void CenterOnLatLon(float lat, float lon, bool animated=true)
    {
        // This is the only centering method that tolerates a missing map, so calls made before the
        // map exists are ignored.
        if (map != null)
        {
            map.CenterOnLatLon(lat, lon, animated);
        }
    }

    public void AddBottomScreenOffset(string key, float offset, bool reCenter)
    {
        // Offsets are stored under a key so that RemoveScreenOffset can remove that one later.
        // reCenter is passed on to the map.
        map.AddBottomScreenOffset(key, offset, reCenter);
    }

    public void AddTopScreenOffset(string key, float offset, bool reCenter)
    {
        map.AddTopScreenOffset(key, offset, reCenter);
    }

    public void RemoveScreenOffset(string key, bool reCenter)
    {
        map.RemoveScreenOffset(key, reCenter);
    }

    public Vector2 ScreenCoordForLatLon(Vector2 latlon)
    {
        return map.ScreenCoordForLatLon(latlon);
    }

    public Vector2 LatLonForScreenCoord(Vector2 screenCoord)
    {
        return map.LatLonForScreenCoord(screenCoord);
    }

    public void EnableDragging()
    {
        map.EnableDragging();
    }

    public void DisableDragging()
    {
        map.DisableDragging();
    }

    #endregion

    #region Animations

    public void MovePopupsToForeground()
    {
        // The foreground container is moved second, so it ends last among the siblings and is
        // drawn above the normal popup container.
        _popupGO.transform.SetAsLastSibling();
        _foregroundPopupGO.transform.SetAsLastSibling();
    }

    #endregion

    public void StartCameraShake()
    {
        // Only one continuous shake exists at a time, and repeat calls while it runs do nothing.
        if (shake == null)
        {
            shake = CameraShaker.Instance.StartShake(CAMERA_SHAKE_MAGNITUDE, CAMERA_SHAKE_ROUGHNESS, CAMERA_SHAKE_FADE_IN);
            // Stops the shaker from discarding the instance when it becomes inactive.
            // EndCameraShake sets this back to true.
            shake.DeleteOnInactive = false;

            // Mostly horizontal movement (full x, a fifth of y) and no rotation.
            shake.PositionInfluence = new Vector3(1f, 0.2f, 0);
            shake.RotationInfluence = Vector3.zero;
        }
    }

    public void EndCameraShake()
    {
        if (shake != null)
        {
            // Allowing deletion lets the shaker drop the instance once the fade-out ends. Clearing
            // the field lets a later StartCameraShake create a new one.
            shake.DeleteOnInactive = true;
            shake.StartFadeOut(CAMERA_SHAKE_FADE_OUT);
            shake = null;
        }
    }

    public void OnceCameraShake()
    {
        // A separate one-shot shake with the same settings. It does not touch the continuous shake
        // field.
        CameraShaker.Instance.ShakeOnce(CAMERA_SHAKE_MAGNITUDE, CAMERA_SHAKE_ROUGHNESS, CAMERA_SHAKE_FADE_IN, CAMERA_SHAKE_FADE_OUT);
    }

    #region Pre Game Screen
    public void RemovePreGameScreen(bool fadeOut)
    {
        if (_preGameScreen != null)
        {
            _preGameScreen.GetComponent<PreGameView>().Remove(fadeOut);
            // Cleared so that later Remove or Dim calls do nothing.
            _preGameScreen = null;
        }
    }

    public void DimPreGameScreen()
    {
        if (_preGameScreen != null)
        {
            _preGameScreen.GetComponent<PreGameView>().Dim();
        }
    }
    #endregion

}
