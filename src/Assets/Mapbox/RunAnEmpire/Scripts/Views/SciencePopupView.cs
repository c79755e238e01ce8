/*
 * Science popup widgets. Initialize forwards era and close button clicks as events, and
 * SciencePopupController, created by CreateController, handles them and writes the science and
 * bonus texts.
 */
#pragma warning disable 0649
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class SciencePopupView : PopupView {
    public TMP_Text scienceText;
    public TMP_Text bonusText;
    public Button eraButton;
    public Button closeButton;

    public event Action onClickClose;
    public event Action onClickEra;

    public override PopupController CreateController() {
        return new SciencePopupController();
    }

    public override void Initialize() {
        eraButton.onClick.AddListener(delegate {
            if (onClickEra != null) {
                onClickEra();
            }
        });

        closeButton.onClick.AddListener(delegate {
            if (onClickClose != null) {
                onClickClose();
            }
        });
    }
}
