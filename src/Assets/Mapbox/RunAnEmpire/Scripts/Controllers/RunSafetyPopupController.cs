/*
 * Closes the run-safety popup by ending its controller when the view's action button is clicked.
 */
using UnityEngine;


public class RunSafetyPopupController : PopupController {
    public override void Initialize(PopupView popupView) {
        base.Initialize(popupView);

        (popupView as RunSafetyPopupView).onActionButtonClick += End;
    }
}
