/*
 * Closes the static popup when its done button is clicked or when the area outside it is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaticPopupController : PopupController {

    public override void Initialize(PopupView popupView) {
        (popupView as StaticPopupView).doneButton.onClick.AddListener(End);
    }

    public override void OnClickOutOfPopup()
    {
        End();
    }
}
