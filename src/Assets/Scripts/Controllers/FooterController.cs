/*
 * Builds the footer view from a prefab and keeps it in step with the display mode (NORMAL,
 * OTHER_EMPIRE or RUN), login state, Strava link, units and economy values. It does this by
 * routing the view's button events and the state manager's events into handlers. The view is
 * initialized with this controller as its delegate, and the controller then subscribes to
 * everything it needs. The constructor ends by refreshing login and Strava display so the footer
 * reflects the current player at once. The showCooldown flag is shared state: UpdateDisplayMode
 * sets it, HandleCanRunAgain clears it, and GetMainButtonText reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

/// <summary>
/// Passed to the view as its FooterViewDelegate in the constructor.
/// </summary>
public class FooterController : RAEObject, FooterViewDelegate
{
    /// <summary>
    /// Raised by HandleRightClick before the map is centered.
    /// </summary>
    public event Action onLocationClick;

    private const string START_RUN_TEXT = "START";
    private const string FINISH_RUN_TEXT = "HOLD TO FINISH";

    private FooterView view;

    /// <summary>
    /// True when the current player cannot run yet in NORMAL or OTHER_EMPIRE mode; while true and a
    /// player exists, the main button text is the run cooldown instead of the mode text.
    /// </summary>
    private bool showCooldown;

    public FooterController(GameObject parent)
    {
        var go = GameObject.Instantiate(store.footer);
        // Passing false keeps the prefab's local layout values rather than preserving its world
        // position.
        go.transform.SetParent(parent.transform, false);
        view = go.GetComponent<FooterView>();

        // Must run before the subscriptions and UpdateDisplayMode below, which all reach into the
        // view.
        view.Initialize(this);

        // Guarded because UpdateDisplayMode reads currentPlayer.flags and
        // currentPlayer.useImperial.
        if (currentPlayer != null)
        {
            UpdateDisplayMode(DisplayMode.NORMAL);
		}

        view.onPlayerListButtonClick += HandlePlayerListClick;

        view.onMainButtonClick += HandleMainClick;

        view.onLegalButtonClick += HandleLegalClick;

        view.onLoginButtonClick += HandleLoginClick;
        view.onLogoutButtonClick += HandleLogoutClick;
        view.onSignupButtonClick += HandleSignupClick;
        view.onStravaButtonClick += HandleStravaClick;

        view.onRightButtonClick += HandleRightClick;
        view.onLeftButtonClick += HandleLeftClick;

        view.onUsernameButtonClick += HandleUsernameButtonClick;
        view.onUnitsButtonClick += HandleUnitsButtonClick;
        view.onBackButtonClick += HandleBackButtonClick;
        view.onReportBugButtonClick += HandleReportBugClick;

        view.onEditUsername += HandleEditUsername;
        view.onUnitToggle += HandleUnitToggle;

        stateManager.runState.onCanRunAgain += HandleCanRunAgain;

        stateManager.uiState.onHexSelect += HandleSelectHex;
        stateManager.uiState.onHexDeselect += HandleDeselectHex;

        stateManager.uiState.signalAchievementNotification += HandleAchievementNotification;

        stateManager.worldState.onRunningUnlocked += HandleUnlockRunning;

        stateManager.worldState.onAchievementCompleted += HandleAchievementCompleted;
        stateManager.worldState.onAchievementTracked += HandleAchievementTracked;

        // Each new profit-per-hex value is pushed straight to the footer label.
        stateManager.worldState.economy.profitPerHex.Subscribe(v =>
        {
            view.SetProfitPerHex(v);
        });

        // The rank-0 structure's canBuy toggles the pulsing notification on the left button.
        // UpdateDisplayMode also turns it on in NORMAL mode and off in RUN mode, so whichever runs
        // last decides what is shown.
        stateManager.worldState.economy.GetStructure(0).canBuy.Subscribe(can =>
        {
            if (can)
            {
                view.leftNotification.gameObject.SetActive(true);
                view.leftNotification.StartPulsate();
            }
            else
            {
                view.leftNotification.gameObject.SetActive(false);
                view.leftNotification.StopPulsate();
            }
        });

        // A player reset is handled exactly like a login.
        stateManager.onResetPlayer += HandleLogin;

        stateManager.onSignup += HandleSignup;
        stateManager.onDropSession += HandleDropSession;

        // Half-hides the view and refreshes both the login and Strava displays for the player
        // present at construction.
        HandleLogin();

        UpdateStravaDisplay();
    }

    /// <summary>
    /// Cooldown text wins over every mode. Otherwise NORMAL and OTHER_EMPIRE both read START, and
    /// RUN depends on the run state: RUNNING gives HOLD TO FINISH, RUN_END gives null, and OFF or
    /// any other state gives an empty string.
    /// </summary>
    public string GetMainButtonText()
    {
        if (showCooldown && currentPlayer != null)
        {
            return stateManager.worldState.GetRunCooldown().ToString();
        }

        switch (displayMode)
        {
            case DisplayMode.NORMAL:
                return START_RUN_TEXT;
            case DisplayMode.OTHER_EMPIRE:
                return START_RUN_TEXT;
            case DisplayMode.RUN:
                switch (stateManager.runState.state)
                {
                    case RunModelState.OFF:
                        return string.Empty;
                    case RunModelState.RUNNING:
                        return FINISH_RUN_TEXT;
                    case RunModelState.RUN_END:
                        return null;
                    default:
                        return string.Empty;
                }
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Compares the position from uiManager (y as latitude, x as longitude) with the device
    /// location; a LatLonDistance result under 1000 means the button centers on the stronghold
    /// instead of the player.
    /// </summary>
    private bool ShowCenterOnStronghold()
    {
        if (currentPlayer != null)
        {
            var pos = uiManager.GetCurrentLatLon();

            var distance = LatLonMath.LatLonDistance(pos.y, pos.x, locationManager.lat, locationManager.lon);

            return distance < 1000;
        }

        return false;
    }

    public void AddArrowOnLeftButton()
    {
        TutorialArrow.CreateTutorialArrow(view.leftButton.gameObject, Vector2.up, distance: 20f, size: 1.5f);
    }

    public void RemoveArrowOnLeftButton()
    {
        TutorialArrow.ClearTutorialArrow(view.leftButton.gameObject);
    }

    public void UpdateCenterButtonIcon()
    {
        // Uses the same test as HandleRightClick, so the icon always matches what a click will do.
        view.rightButtonSprite = ShowCenterOnStronghold() ? store.centerOnStrongholdSprite : store.centerOnPlayerSprite;
    }

    public void UpdateLeftButtonIcon()
    {
        // Any mode not listed leaves the current sprite unchanged.
        switch (displayMode)
        {
            case DisplayMode.NORMAL:
                view.leftButtonSprite = store.openEmpireIcon;
                break;
            case DisplayMode.RUN:
                view.leftButtonSprite = store.cross;
                break;
            case DisplayMode.OTHER_EMPIRE:
                view.leftButtonSprite = store.cross;
                break;
        }
    }

    public bool IsShown()
    {
        return view.position == FooterPosition.REVEALED;
    }

    public void Toggle()
    {
        view.Toggle();
    }

    /// <summary>
    /// Requires a non-null currentPlayer, since its Strava token is read after the mode update.
    /// </summary>
    public void Show(bool animate, DisplayMode mode)
    {
        if (animate)
        {
            view.gameObject.SetActive(true);
            // An animated show starts the footer in its half-hidden position.
            view.HalfHide();
        }
        else
        {
            view.gameObject.SetActive(true);
        }

        UpdateDisplayMode(mode);

        // Refetches the player to pick up a Strava token, but only when logged in and either in
        // debug or without a token yet.
        if (Consts.DEBUG || string.IsNullOrEmpty(currentPlayer.stravaToken))
        {
            if (stateManager.IsLoggedIn())
            {
                PRISAREN.API.PlayerResource.Fetch(MainManager.instance, (player) =>
                {
                    currentPlayer.stravaToken = player.stravaAccessToken;

                    // The fetch completes later, so the view is checked before refreshing the
                    // Strava display; a failed fetch is ignored.
                    if (view != null)
                    {
                        UpdateStravaDisplay();
                    }
                }, (err) =>
                {

                });
            }
        }
    }

    public void Hide(bool animate)
    {
        if (animate)
        {
            view.Hide();
        }
        else
        {
            view.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Applies the mode-specific layout first, then the parts shared by all modes: the main button
    /// is shown only when currentPlayer.flags.canRun is set, and distance units follow useImperial.
    /// currentPlayer must be non-null.
    /// </summary>
    public void UpdateDisplayMode(DisplayMode mode)
    {
        if (mode == DisplayMode.NORMAL)
        {
            // Only turns the notification on; turning it off is left to the canBuy subscription.
            if (stateManager.worldState.economy.CanBuildRank0())
            {
                view.leftNotification.gameObject.SetActive(true);
                view.leftNotification.StartPulsate();
            }

            view.SetActiveLeftButton(true);

            // Seeds showCooldown so GetMainButtonText shows the cooldown until HandleCanRunAgain
            // clears it.
            if (stateManager.worldState.CanCurrentPlayerRun())
            {
                showCooldown = false;
            }
            else
            {
                showCooldown = true;
            }

            view.enablePlayerListButton = false;
            view.backgroundColor = view.normalColor;
            view.UseDurationClick(false);
            view.ShowProfitPerHex(true);
        }
        else if (mode == DisplayMode.OTHER_EMPIRE)
        {
            view.SetActiveLeftButton(true);

            if (stateManager.worldState.CanCurrentPlayerRun())
            {
                showCooldown = false;
            }
            else
            {
                showCooldown = true;
            }

            view.backgroundColor = view.raidColor;
            view.UseDurationClick(false);
        }
        else if (mode == DisplayMode.RUN)
        {
            // The cancel button appears only when runCount is above zero; for example, a player
            // with runCount 0 gets no left button during the run.
            var runCount = currentPlayer.runCount;
            var enableRunCancel = runCount > 0;

            view.SetActiveLeftButton(enableRunCancel);

            view.HalfHide();

            view.enablePlayerListButton = false;

            view.backgroundColor = view.normalColor;

            // In RUN mode the main button needs a press and hold instead of a tap.
            view.UseDurationClick(true);

            // If the run has already ended, the footer is hidden with an animation.
            if (stateManager.runState.state == RunModelState.RUN_END)
            {
                this.Hide(true);
            }

            view.ShowProfitPerHex(false);

            view.leftNotification.gameObject.SetActive(false);
        }

        if (currentPlayer.flags.canRun)
        {
            view.ShowMainButton();
        }
        else
        {
            view.HideMainButton();
        }

        if (currentPlayer.useImperial)
        {
            view.SetAsImperial();
        }
        else
        {
            view.SetAsMetric();
        }
    }

    public void DisableRunCancel()
    {
        // Only acts during a run; in other modes the left button is not a cancel button.
        if (displayMode == DisplayMode.RUN)
        {
            view.SetActiveLeftButton(false);
        }
    }

    public void ShowAchievements()
    {
        Debug.LogError("DEAD CODE");

        view.Hide();
    }

    public void ShowArrowOnLocation()
    {
        TutorialArrow.CreateTutorialArrow(view.rightTutorialArrowTarget, Vector2.up, distance: 0f, size: 1f);
    }

    public void ClearArrowOnLocation()
    {
        TutorialArrow.ClearTutorialArrow(view.rightTutorialArrowTarget);
    }

    public void UpdateCoinRank()
    {
        // Reads the current profit value once, outside the subscription made in the constructor.
        view.SetProfitPerHex(stateManager.worldState.economy.profitPerHex.Value);
    }

    public void HandlePlayerListClick()
    {
        Debug.LogError("DEAD CODE");
    }

    public void HandleLeftClick()
    {
        // What the left button does depends on the mode: NORMAL opens the build menu, OTHER_EMPIRE
        // returns to the normal root controller, and RUN asks for confirmation before cancelling
        // the run.
        if (displayMode == DisplayMode.NORMAL)
        {
            // Sets the static flag on MapIndicatorView before the build menu opens.
            MapIndicatorView.PRESSED_ON_INDICATOR = true;

            stateManager.uiState.ShowBuildMenu(false);
        }
        else if (displayMode == DisplayMode.OTHER_EMPIRE)
        {
            uiManager.SwitchMode<NormalRootController>();
        }
        else if (displayMode == DisplayMode.RUN)
        {
            uiManager.popup.ShowGenericPopup(
                GenericPopupModel.Base,
                "cancel run",
                "Are you sure you want to cancel your current run?",
                "cancel run",
                "continue running",
                () => {
                    // Confirming ends the run through EndRunAndForget; choosing "continue running"
                    // does nothing.
                    stateManager.runState.EndRunAndForget();
                },
                () => {
                },
                null,
                true
            );
        }
    }

    public void HandleMainClick()
    {
        // Outside a run, the checks run in order — hearts, production, GPS accuracy, cooldown —
        // and the first one that fails shows its popup and logs a Run_Declined event with its
        // reason. For example, a player with zero hearts who is also on cooldown sees only the
        // buy-heart popup. The run starts only when every check passes.
        if (displayMode == DisplayMode.NORMAL || displayMode == DisplayMode.OTHER_EMPIRE)
        {
            if (currentPlayer.heart == 0)
            {
                Analytics.Track("Run_Declined", new Dictionary<string, object>() { { "Reason", "No_Hearts" } });

                uiManager.popup.ShowPopup(store.buyHeartPopup, null, true);
            }
            else if (stateManager.worldState.economy.GetCoinsCollectedDuringRun(1).IsZero)
            {
                Analytics.Track("Run_Declined", new Dictionary<string, object>() { { "Reason", "No_Production" } });

                uiManager.popup.ShowGenericPopup(
                    GenericPopupModel.Base,
                    "No production",
                    "You need at least one production building to start a run.\n\nWithout them, you can't earn coins.",
                    "ok",
                    () =>
                    {
                        stateManager.uiState.ShowBuildMenu(false);
                    },
                    true
                );
            }
            else if (locationManager.horizontalAccuracy > Consts.Run.MIN_ACCURACY_TO_START)
            {
                Analytics.Track("Run_Declined", new Dictionary<string, object>() { { "Reason", "GPS_Issue" } });

                uiManager.popup.ShowGenericPopup(
                    GenericPopupModel.Base,
                    "GPS ISSUE",
                    "We can't accurately pinpoint your location, make sure you start outside to have the best GPS accuracy.",
                    "OK",
                    null,
                    true
                );
            }
            else if (!stateManager.worldState.CanCurrentPlayerRun())
            {
                Analytics.Track("Run_Declined", new Dictionary<string, object>() { { "Reason", "On_Cooldown" } });

                // The gem price is read once, before the popup, so the message shows the price at
                // that moment.
                var gems = stateManager.worldState.CancelRunCooldownWithPremiumCost();

                uiManager.popup.ShowGenericPopup(
                    GenericPopupModel.Base,
                    "RUN COOLDOWN",
                    "You need to gather yourself between runs, or, you can spend gems to refresh yourself.\n\nCancel cooldown for " + gems + " gem" + (gems > 1 ? "s" : string.Empty) + "?",
                    "NO",
                    "YES",
                    () =>
                    {
                    },
                    () =>
                    {
                        // Affordability is checked again on YES because the popup may stay open
                        // while the balance changes.
                        if (stateManager.worldState.CanCancelRunCooldownPremium())
                        {
                            stateManager.worldState.CancelRunCooldownWithPremium();
                        }
                        else
                        {
                            uiManager.popup.ShowGenericPopup(
                                GenericPopupModel.Base,
                                "Not enough gems",
                                "You don't have enough gems, go to your market to buy some more.",
                                "OK",
                                null,
                                true
                            );
                        }
                    }, 
                    null,
                    true
                );
            }
            else
            {
                uiManager.SwitchToRun(false, true);
            }
        }
        else if (displayMode == DisplayMode.RUN && stateManager.runState.state == RunModelState.RUNNING)
        {
            stateManager.runState.EndRun();
        }
    }

    public void HandleRightClick()
    {
        // Half-hides the footer only when no run is active.
        if (stateManager.runState.state == RunModelState.OFF)
        {
            view.HalfHide();
        }

        if (onLocationClick != null)
        {
            onLocationClick();
        }

        // Centers on the stronghold or on the player using the same distance test that picks the
        // icon.
        if (ShowCenterOnStronghold())
        {
            uiManager.CenterOnStronghold();
        }
        else
        {
            uiManager.CenterAndLockOnPlayer();
        }
    }

    public void HandleUsernameButtonClick()
    {
        view.ToUsername(currentPlayer.name);
    }

    public void HandleUnitsButtonClick()
    {
        view.ToUnits();
    }

    public void HandleBackButtonClick()
    {
        // On the main page Back just half-hides the footer; on any other page it first saves the
        // username field.
        if (view.isOnMain)
        {
            view.HalfHide();
        }
        else
        {
            if (string.IsNullOrEmpty(view.usernameField.text))
            {
                // An empty field is saved as "unnamed player" rather than sent as an empty name.
                stateManager.worldState.SetCurrentUsernameAndSendToServer("unnamed player");
            }
            else
            {
                stateManager.worldState.SetCurrentUsernameAndSendToServer(view.usernameField.text);
            }

            view.ToMain(animated: true);

            // Refreshes the analytics alias after the username may have changed.
            currentPlayer.SetAnalyticsAlias();
        }
    }

    public void HandleReportBugClick()
    {
        FeedbackEmailUtility.RequestFeedbackEmail(currentPlayer, stateManager.worldState.economy);
    }

    public void HandleLoginClick()
    {
        uiManager.popup.ShowPopup(store.loginPopup, null, true);
    }

    public void HandleSignupClick()
    {
        uiManager.popup.ShowPopupStory(new SignupPopupStory(), null);
    }

    public void HandleLogoutClick()
    {
        uiManager.popup.ShowGenericPopup(
            GenericPopupModel.Base,
            "Log out",
            "Are you sure you wish to log out?",
            "Cancel",
            "Log out",
            () =>
            {

            },
            () =>
            {
                view.HalfHide();
                stateManager.Logout();
            },
            null,
            true
        );
    }

    public void HandleEditUsername(string name)
    {
    }

    public void HandleUnitToggle()
    {
        // Flips the player's unit preference and immediately relabels the view to match.
        currentPlayer.useImperial = !currentPlayer.useImperial;

        if (currentPlayer.useImperial)
        {
            view.SetAsImperial();
        }
        else
        {
            view.SetAsMetric();
        }
    }

    public void HandleLegalClick()
    {
        Application.OpenURL("http://www.game-site.example/legal/");
    }

    private void HandleStravaClick()
    {
        Analytics.Track("Strava_Link_Attempt");

        // The server returns a temporary identifier, which is used to build the Strava authorize
        // URL. The footer hides before that URL opens. A failure is shown on the foreground popup
        // layer.
        PRISAREN.API.StravaResource.InitPlayer(MainManager.instance, (temporaryIdentifier) =>
        {
            this.Hide(true);
            Application.OpenURL(PRISAREN.API.StravaResource.AuthorizeURL(temporaryIdentifier));
        }, (err) =>
        {
            uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Error, "Failed to link", "A problem occured, try again later", "ok", null, true);
        });
    }

    private void HandleCanRunAgain()
    {
        // Lets GetMainButtonText return to the mode text.
        showCooldown = false;
    }

    /// <summary>
    /// Selecting a hex hides the footer fully; deselecting brings it back half-hidden.
    /// </summary>
    private void HandleSelectHex(HexModel hex)
    {
        Hide(true);
    }

    private void HandleDeselectHex(HexModel hex)
    {
        view.HalfHide();
    }

    private void HandleUnlockRunning()
    {
        // Reapplies the current mode so the main button appears now that flags.canRun may have
        // changed.
        UpdateDisplayMode(displayMode);
    }

    private void HandleAchievementNotification()
    {
        // A notification is shown only while the footer is active, half-hidden and not showing
        // achievements; otherwise the signal is ignored.
        if (view.position == FooterPosition.HALF_HIDDEN && view.gameObject.activeSelf && !view.showAchievements)
        {
            AchievementNotificationModel notification = stateManager.uiState.GetAchievementNotification();

            if (notification != null)
            {
                // Completed achievements and newly added goals get different headings and colors.
                if (notification.achievement.completed)
                {
                    view.ShowAchievementNotification("Goal completed!", notification.achievement.name, view.goalCompleteColor);
                }
                else
                {
                    view.ShowAchievementNotification("New goal", notification.achievement.name, view.newGoalColor);
                }
            }
        }
    }

    private void HandleAchievementCompleted(AchievementModel a)
    {
        Debug.LogError("DEAD CODE");
    }

    private void HandleAchievementTracked(AchievementModel a)
    {
        Debug.LogError("DEAD CODE");
    }

    private void HandleLogin()
    {
        view.HalfHide();
        UpdateLoggedInDisplay();
        UpdateStravaDisplay();
    }

    private void HandleSignup()
    {
        UpdateLoggedInDisplay();
    }

    private void HandleDropSession()
    {
        UpdateLoggedInDisplay();
    }

    private void UpdateLoggedInDisplay()
    {
        // When logged in, the view shows the player's email; otherwise it shows the logged-out
        // buttons.
        if (stateManager.IsLoggedIn())
        {
            view.ShowAsLoggedIn(currentPlayer.email);
        }
        else
        {
            view.ShowAsLoggedOut();
        }
    }

    private void UpdateStravaDisplay()
    {
        // Linked means a non-empty Strava token; no player counts as not linked.
        if (currentPlayer != null && !string.IsNullOrEmpty(currentPlayer.stravaToken))
        {
            view.ShowAsLinkedToStrava();
        }
        else
        {
            view.ShowAsNotLinkedToStrava();
        }
    }
}
