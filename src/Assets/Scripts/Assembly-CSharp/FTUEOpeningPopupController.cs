/*
 * Connects the opening slideshow view's done event to ending this popup, and its login event to
 * showing the login popup over it.
 */
using UnityEngine;

public class FTUEOpeningPopupController : PopupController {

	public override void Initialize( PopupView popupView )
	{
		base.Initialize( popupView );
		
		FTUEOpeningPopupView view = popupView as FTUEOpeningPopupView;
		view.onDone += End;
		view.onLogin += HandleLogin;
	}

	private void HandleLogin()
	{
		uiManager.foregroundPopup.ShowPopup(store.loginPopup, null, true);
	}
}
