/*
 * Builds the notification tray from its prefab under the given parent. A click on the tray's tower
 * notification calls CenterOnStronghold, and Show and Hide switch the whole tray object on or off.
 */
using UnityEngine;

public class NotificationTrayController : RAEObject {
	private NotificationTrayView view;

	public NotificationTrayController (GameObject parentGO)
	{
		GameObject trayGO = GameObject.Instantiate (PrefabStore.store.notificationTray);
		// Passing false makes the tray keep its prefab local layout under the new parent instead
		// of keeping its world position.
		trayGO.transform.SetParent (parentGO.transform, false);

		view = trayGO.GetComponent<NotificationTrayView>();
		view.Initialize();

		view.onTowerNotificationClick += HandleTowerNotificationClick;
	}

	// show
	//
	public void Show()
	{
		view.gameObject.SetActive( true );
	}

	// hide
	//
	public void Hide()
	{
		view.gameObject.SetActive( false );
	}

	// handlers
	//

	private void HandleTowerNotificationClick()
	{
		uiManager.CenterOnStronghold();
	}
}
