/*
 * Abstract MonoBehaviour base that gives subclasses shortcut properties to the managers held by
 * MainManager.instance, plus a delayed-callback helper. Each property is re-evaluated on every
 * access, so it reflects whatever the singleton holds at that moment.
 */
using System.Collections;
using UnityEngine;

public abstract class RAEMonoBehaviour : MonoBehaviour

{
	public PrefabStore store => PrefabStore.store;
	public PlayerModel currentPlayer => mainManager._stateManager.worldState.currentPlayer;
	public MainManager mainManager => MainManager.instance;
	public FacebookManager facebookManager => mainManager._facebookManager;
	public LocationManager locationManager => mainManager._locationManager;
	public UIManager uiManager => mainManager._uiManager;
	public StateManager stateManager => mainManager._stateManager;
	public AudioManager audioManager => mainManager._audioManager;
    public ClockManager clockManager => mainManager._clockManager;

    public long seconds => clockManager.seconds;

    /// <summary>
    /// Starts the coroutine on mainManager rather than this component, so the delay keeps running
    /// while this object is disabled or destroyed.
    /// </summary>
    public void DoAfterDelay(float sec, System.Action callback)
    {
        mainManager.StartCoroutine(DoAfterDelayEnumerator(sec, callback));
    }

    public IEnumerator DoAfterDelayEnumerator(float sec, System.Action callback)
    {
        // WaitForSeconds uses scaled time, so with Time.timeScale at 0 the callback never runs.
        yield return new WaitForSeconds(sec);
        callback();
    }

    public DisplayMode displayMode => uiManager.displayMode;
}
