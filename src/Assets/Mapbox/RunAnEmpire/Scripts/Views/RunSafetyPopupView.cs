/*
 * Popup view that creates a RunSafetyPopupController and forwards each click of its action button
 * to the onActionButtonClick event.
 */
#pragma warning disable 0649
using UnityEngine;
using System;
using UnityEngine.UI;

public class RunSafetyPopupView : PopupView {
    public Button actionButton;

    public event Action onActionButtonClick;

    public override PopupController CreateController() {
        return new RunSafetyPopupController();
    }

    public override void Initialize() {
        actionButton.onClick.AddListener(delegate {
            // With no subscribers a click does nothing.
            if (onActionButtonClick != null) {
                onActionButtonClick();
            }
        });
    }
}
