/*
 * Holds the three game states (world, run, UI) and keeps them in step with the login session. Init
 * builds the states, restores the session and state data from local cache, then syncs with the
 * server: a stored user id makes every state handle the login, otherwise a new player is created.
 * Master login mode loads another account's data by email instead. Switching players saves the
 * current state, resets and reloads all states, and restores the earlier session if that fails.
 * Save and load fan out to each state and to the local save.
 */
using System;
using System.Collections.Generic;
using PRISAREN.API;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class StateManager : BaseManager {
  /// <summary>
  /// Set by LogIn and never cleared here.
  /// </summary>
  public static bool IsLoginSession;

  public WorldState worldState;
  public RunState runState;
  public UIState uiState;

  public event System.Action onResetPlayer;
  public event System.Action onSignup;
  public event System.Action onDropSession;

  /// <summary>
  /// This order sets the order of update, save, load, reset and initialization.
  /// </summary>
  public State[] states;

  public StateManager() {

  }

  /// <summary>
  /// On each path onInit is reached once, provided the resource and state callbacks each fire once.
  /// </summary>
  public override void Init(Action onInit) {
    
    worldState = new WorldState();
    runState = new RunState();
    uiState = new UIState();
    states = new State[] {
          worldState,
          runState,
          uiState
        };
    

    if (mainManager.useMasterLogin) {
      Debug.LogError("Using master mode!!");
      Debug.LogError("Using master mode!!");
      Debug.LogError("Using master mode!!");
      Debug.LogError("Using master mode!!");
      Debug.LogError("Using master mode!!");
      // Master mode builds WorldIO.masterLoginSave from the other player's data plus
      // simulatedRunCount blank run summaries (3 gives three), then skips the server sync.
      PlayerResource.__FindWithoutLogin__(MainManager.instance, mainManager.userEmail, mainManager.masterPassword, (player) => {
        WorldIO.masterLoginSave = AllPlayerModel.Create(player, new List<RunResource>(), new List<CastleResource>());
        for (int i = 0; i < MainManager.instance.simulatedRunCount; i++) {
          WorldIO.masterLoginSave.runs.Add(new RunSummaryModel());
        }

        LoadFromCache();

        onInit();
      }, (err) => {
        Debug.LogError("[StateManager] Failed to login as other player");
        // If the master lookup fails, startup falls back to the normal cache-then-sync path.
        LoadFromCache();
        
        InitialSyncWithServer(onInit);
      });
    } else {
      LoadFromCache();
      
      InitialSyncWithServer(onInit);
    }
  }

  public override void Update() {
    foreach (State state in states) {
      state.Update();
    }

  }

  public bool IsLinkedToEmail() {
    return worldState != null && currentPlayer != null && !String.IsNullOrEmpty(currentPlayer.email);
  }

  public bool IsLoggedIn() {
    return SessionResource.LoggedIn;
  }

  public void Reset() {
    Logout();
  }

  public void Logout() {
    SessionResource.Logout();
    CreatePlayer(() => {
      Debug.Log("[StateManager] Player created!");
    }, () => {
      Debug.LogError("[StateManager] Failed to create player");
    });
  }

  public void LogIn(string email, string password, System.Action<LogInError> callback) {
    IsLoginSession = true;
    // Logging in with the current player's email keeps the loaded states; any other email rebuilds
    // them for the new account.
    var logInAsCurrent = currentPlayer != null && currentPlayer.email == email;

    // Captured before Login replaces the session, so UpdatePlayer can restore it on failure.
    var savedSession = SessionResource.GetSession();
    SessionResource.Login(email, password, mainManager, () => {
      if (logInAsCurrent) {
        callback(LogInError.NONE);
      } else {
        UpdatePlayer(() => {
          callback(LogInError.NONE);
        }, () => {
          callback(LogInError.UNKNOWN_ERROR);
        }, savedSession);
      }
    }, (err) => {
      if (err.type == APIError.Type.AuthenticationNotAuthorized) {
        callback(LogInError.INVALID_LOGIN);
      } else {
        callback(LogInError.UNKNOWN_ERROR);
      }
    });
  }

  public void SignUp(string email, string password, string username, System.Action<SignUpError> callback) {
    // Signup attaches credentials to an existing local player, so it fails at once when none is
    // loaded.
    if (currentPlayer == null) {
      callback(SignUpError.UNKNOWN_ERROR);
      return;
    }
    PlayerResource.Signup(email, username, password, mainManager, () => {
      SessionResource.Login(email, password, mainManager, () => {
        // The player gets the credentials whether or not the follow-up login succeeds, but only
        // success sets sendToServerASAP and fires onSignup.
        currentPlayer.email = email;
        currentPlayer.password = password;
        currentPlayer.name = username;
        worldState._SetCurrentUsername(username);
        worldState.sendToServerASAP = true;
        if (onSignup != null) {
          onSignup();
        }
        callback(SignUpError.NONE);
      }, (err) => {
        currentPlayer.email = email;
        currentPlayer.password = password;
        currentPlayer.name = username;
        worldState._SetCurrentUsername(username);
        callback(SignUpError.LOGIN_FAILED);
        return;
      });
    }, (err) => {
      if (err.type == APIError.Type.AuthenticationInvalidPassword) {
        callback(SignUpError.PASSWORD_TOO_SHORT);
      } else if (err.type == APIError.Type.AuthenticationUserAlreadyExists) {
        callback(SignUpError.USERNAME_DUPLICATE);
      } else {
        callback(SignUpError.UNKNOWN_ERROR);
      }
      return;
    });
  }

  public void CheckSignup(string email, string username, System.Action<SignUpError> callback) {
    // Length is checked first, then characters: letters, digits and '_' pass, so "a_b1" is
    // accepted and "a-b" is rejected at '-'. The server check runs only after both local checks
    // pass.
    if (username.Length < PlayerModel.MIN_NAME_SIZE || username.Length > PlayerModel.MAX_NAME_SIZE) {
      callback(SignUpError.INCORRECT_USERNAME_LENGTH);
      return;
    }
    foreach (char c in username) {
      if (!IsValidUsername(c)) {
        callback(SignUpError.INCORRECT_USERNAME_FORMAT);
        return;
      }
    }
    PlayerResource.ValidateUsername(mainManager, username, () => {
      callback(SignUpError.NONE);
    }, (err) => {
      if (err.type == APIError.Type.UsernameTaken) {
        callback(SignUpError.USERNAME_DUPLICATE);
      } else {
        callback(SignUpError.UNKNOWN_ERROR);
      }
    });
  }

  public void DropSession() {
    SessionResource.Logout();
    if (onDropSession != null) {
      onDropSession();
    }
  }

  static bool IsValidUsername(char c) {
    return char.IsLetterOrDigit(c) || c.Equals('_');
  }

  /// <summary>
  /// Same as a player switch, but with no earlier session to restore on failure.
  /// </summary>
  private void CreatePlayer(System.Action success, System.Action failure) {
    UpdatePlayer(success, failure, null);
  }

  private void UpdatePlayer(System.Action success, System.Action failure, SessionResource savedSession) {
    if (currentPlayer != null) {
      // Saves the current player before the states are reset, so the failure path can reload that
      // data from cache.
      SaveToCache();
    }
    foreach (State state in states) {
      state.Reset();
    }
    HandleNewPlayer(() => {
      // On success the cache is cleared before the states initialize for the new player.
      LocalSave.save.ClearCache(false, false);

      stateManager.InitState();

      if (onResetPlayer != null) {
        onResetPlayer();
      }
      success();
    }, () => {
      // On failure the states and the saved session are restored from before the switch, then
      // re-initialized as usual.
      LoadFromCache();
      SessionResource.SetSession(savedSession);
      Debug.LogError("[StateManager] Failed to update state after login");
      Debug.LogError("[StateManager] Session=" + (SessionResource.GetSession() != null ? "set" : "none"));
      stateManager.InitState();
      if (onResetPlayer != null) {
        onResetPlayer();
      }
      failure();
    });
  }

  private void InitialSyncWithServer(System.Action onInit) {
    // A stored user id means an existing account to sync; without one, a player is created first.
    var playerIdExists = currentPlayer != null && !String.IsNullOrEmpty(currentPlayer.userId);
    if (playerIdExists) {
      HandleNewPlayer(() => {
        stateManager.InitState();
        if (onResetPlayer != null) {
          onResetPlayer();
        }
        onInit();
      }, () => {
        // we already signaled as much
        stateManager.InitState();
        if (onResetPlayer != null) {
          onResetPlayer();
        }
        onInit();
      });
    } else {
      this.CreatePlayer(() => {
        Debug.Log("Account created!");
        onInit();
      }, () => {
        Debug.Log("[APIManager] Failed to create an account");
        // the failed login dropped the session: start with a new player, as after a logout
        this.CreatePlayer(onInit, onInit);
      });
    }
  }

  /// <summary>
  /// Asks every state to handle the login and reports once all have called back: failure if any
  /// failed, success otherwise. With three states where the second fails, failure runs after the
  /// third callback. If one state never calls back, neither runs.
  /// </summary>
  private void HandleNewPlayer(System.Action success, System.Action failure) {
    var doneCount = 0;
    var fail = false;
    foreach (State state in states) {
      // Local copy so each failure lambda logs its own state.
      var currentState = state;
      state.HandleLogin(() => {
        doneCount++;
        if (doneCount == states.Length) {
          if (fail) {
            failure();
          } else {
            success();
          }
        }
      }, () => {
        Debug.Log("[StateManager] State " + currentState.GetType().Name + " failed to handle login");
        fail = true;
        doneCount++;
        if (doneCount == states.Length) {
          if (fail) {
            failure();
          } else {
            success();
          }
        }
      });
    }
  }

  public void SaveToCache() {
    // A DEBUG run using a named save without overwrite never writes, which keeps the save intact;
    // master login never writes either.
    if (Consts.DEBUG && mainManager.useSave && !mainManager.overwriteSave) {
      return;
    }

    if (mainManager.useMasterLogin) {
      return;
    }

    Debug.Log("[StateManager] Save to cache");
    foreach (State state in states) {
      state.SaveToCache();
    }
    // The save dictionary is written only after every state has stored into it; the session is
    // cached only when one exists.
    var save = LocalSave.save;
    save.SaveSaveDict();
    var session = SessionResource.GetSession();
    if (session != null) {
      save.CacheSession(session);
    }
  }

  private void LoadFromCache() {
    var save = LocalSave.save;
    var cachedSession = save.GetSessionCache();
    // Without a cached session, any current session is dropped.
    if (cachedSession != null) {
      SessionResource.SetSession(cachedSession);
    } else {
      SessionResource.Logout();
    }
    // The save dictionary must be loaded before the states read from it.
    save.LoadSaveDict();
    foreach (State state in states) {
      state.LoadFromCache();
    }
  }

  private void InitState() {
    foreach (State state in states) {
      state.Initialize();
    }
  }
}
