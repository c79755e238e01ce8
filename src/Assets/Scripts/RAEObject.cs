/*
 * Plain-class counterpart of RAEMonoBehaviour, adding notification and IAP shortcuts. A plain
 * class has no coroutine support of its own, so it borrows MainManager's. Delayed and next-frame
 * callbacks are built on those forwarded coroutines.
 */
using System.Collections;
using UnityEngine;

public abstract class RAEObject

{
	public PrefabStore store => PrefabStore.store;
	public PlayerModel currentPlayer => mainManager._stateManager.worldState.currentPlayer;
	public MainManager mainManager => MainManager.instance;
    public NotificationManager notificationManager => mainManager._notificationManager;
    public ClockManager clockManager => mainManager._clockManager;
    public FacebookManager facebookManager => mainManager._facebookManager;
	public LocationManager locationManager => mainManager._locationManager;
	public UIManager uiManager => mainManager._uiManager;
	public StateManager stateManager => mainManager._stateManager;
	public AudioManager audioManager => mainManager._audioManager;
	public IAPManager iapManager => mainManager._iapManager;

	/// <summary>
	/// Coroutines run on MainManager, so they live as long as that component does, not as long as
	/// this object.
	/// </summary>
	public void StartCoroutine(IEnumerator enumerator)
	{
        mainManager.StartCoroutine(enumerator);
    }

	/// <summary>
	/// Unity stops only the exact IEnumerator instance passed to StartCoroutine, so callers must
	/// keep that reference.
	/// </summary>
	public void StopCoroutine(IEnumerator enumerator)
	{
		mainManager.StopCoroutine(enumerator);
	}



	public long seconds => clockManager.seconds;

	public void DoAfterDelay(float sec, System.Action callback)
	{
		StartCoroutine(DoAfterDelayEnumerator(sec, callback));
	}

	private IEnumerator DoAfterDelayEnumerator(float sec, System.Action callback)
	{
		yield return new WaitForSeconds(sec);
		callback();
	}

	/// <summary>
	/// Defers the action by one frame, for example until objects created this frame have run their
	/// first Update.
	/// </summary>
	public void EndOfFrame(System.Action action)
	{
		StartCoroutine(EndOfFrameEnumerator(action));
	}

	private IEnumerator EndOfFrameEnumerator(System.Action callback)
	{
		// yield return null resumes after the next frame's Update pass.
		yield return null;
		callback();
	}

    public DisplayMode displayMode => uiManager.displayMode;
}
