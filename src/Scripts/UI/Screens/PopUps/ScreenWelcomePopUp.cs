/*
 * Shows the welcome screen, whose two buttons raise view events that the controller handles. The
 * controller records which button was pressed in the view's result and then ends the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WelcomePopupController : PopupController {
	WelcomePopupView view;

	public WelcomePopupController () { }

	public override void Initialize (PopupView popupView) {
		view = popupView as WelcomePopupView;
		view.onOkClick += HandleOkClick;
		view.onAlreadyAccountClick += HandleAlreadyAccountClick;
	}

	void HandleOkClick () {
		// Result 0 means the player continued; HandleAlreadyAccountClick stores 1 for an existing
		// account.
		view.result = 0;
		End();
	}

	void HandleAlreadyAccountClick () {
		view.result = 1;
		End();
	}
}

public class WelcomePopupView : PopupView {
	public Button alreadyAccountButton;
	public Button okButton;
	
	public override PopupController CreateController () {
		return new WelcomePopupController();
	}

	public override void Initialize () {
		// The events are checked for null because a view can be shown without a controller
		// subscribing.
		alreadyAccountButton.onClick.AddListener(() => {
			if (onAlreadyAccountClick != null) {
				onAlreadyAccountClick();
			}
		});
		okButton.onClick.AddListener(() => {
			if (onOkClick != null) {
				onOkClick();
			}
		});
	}
	
	public event Action onAlreadyAccountClick;
	public event Action onOkClick;
}
