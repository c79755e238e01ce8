/*
 * Feeds notifications from the UI state's show and hide events onto one animated bar. A
 * notification that arrives while another is current is held in next. It appears only after the
 * view reports that the current one has finished hiding.
 */
using UnityEngine;

public class TopNotificationController : RAEObject {
	
	private TopNotificationView view;
	private NotificationModel current = null;
	private NotificationModel next = null;
	
	public TopNotificationController( GameObject parent )
	{
		// create bar
		//
		GameObject barGO = GameObject.Instantiate( PrefabStore.store.topNotification );
		barGO.transform.SetParent (parent.transform, false); 

		// init bar
		//
		view = barGO.GetComponent<TopNotificationView>();
		view.Initialize();
		
		stateManager.uiState.onShowNotification += HandleShowNotification;
		stateManager.uiState.onHideNotification += HandleHideNotification;

		view.onHideDone += HandleHideDone;
		view.onShowDone += HandleShowDone;
	}

	public int GameObjectSiblingIndex()
	{
		return view.transform.GetSiblingIndex();
	}
	
	public void HandleHideDone()
	{
		current = null;

		if (next != null)
		{
			current = next;
			view.sprite = next.sprite;
			view.text = next.text;
			view.Show();
			
			next = null;
		}
	}
	
	public void HandleShowDone()
	{
	}
	
	public void HandleShowNotification( NotificationModel notification )
	{
		if (current != null)
		{
			// Only one notification can wait. A later arrival before the hide finishes replaces
			// the pending one.
			next = notification;
		}
		else
		{
			current = notification;
            view.sprite = notification.sprite;
            view.text = notification.text;
			view.Show();
		}
	}

	public void HandleHideNotification( NotificationModel notification )
	{
		// The argument is not checked, so any hide request slides out whatever the bar is showing.
		view.Hide();
	}
}
