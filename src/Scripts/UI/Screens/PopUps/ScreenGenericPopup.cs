/*
 * Ends a generic popup on an outside click or on back only when its view allows it, and runs the
 * view's optional close callback when hiding starts.
 */
using UnityEngine;

public class GenericPopupController : PopupController {
	GenericPopupView view;

	public GenericPopupController () {}

	public override void Initialize (PopupView popupView) {
		view = (popupView as GenericPopupView);
	}

	public override void OnClickOutOfPopup () {
		if (view.allowHideOnClickOutside) {
			End();
		}
	}

	public override void OnStartHide () {
		if (view.onClose != null) {
			view.onClose();
		}
	}

	public override bool HideOnBack() {
		return view.allowHideOnClickOutside;
	}
}
