/*
 * Popup view with just a done button, paired with StaticPopupController; Initialize does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaticPopupView : PopupView {

    public Button doneButton;

    public override void Initialize()
    {

    }

    public override PopupController CreateController()
    {
        return new StaticPopupController();
    }
}
