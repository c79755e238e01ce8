/*
 * Turns the loading view's cancel event into the static cancelRequest flag, which Initialize
 * resets so a previous cancel does not carry over.
 */
using UnityEngine;

public class MapLoadingPopupController : PopupController {

	public static bool cancelRequest = false;

	private MapLoadingPopupView view;

	public override void Initialize( PopupView popupView )
	{
		base.Initialize( popupView );

		MapLoadingPopupController.cancelRequest = false;

		this.view = popupView as MapLoadingPopupView;
		view.onCancel += HandleCancel;
	}

	private void HandleCancel()
	{
		MapLoadingPopupController.cancelRequest = true;
	}
}
