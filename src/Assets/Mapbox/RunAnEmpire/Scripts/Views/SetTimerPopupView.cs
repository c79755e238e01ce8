/*
 * Holds the day, hour and minute texts and the arrow, cancel and confirm buttons of the reminder
 * popup.
 */
#pragma warning disable 0649

using UnityEngine;

using UnityEngine.UI;
using TMPro;

public class SetTimerPopupView : PopupView {
    public TMP_Text dayText;
    public TMP_Text hourText;
    public TMP_Text minuteText;
    public Button dayDownButton;
    public Button dayUpButton;
    public Button hourDownButton;
    public Button hourUpButton;
    public Button minuteDownButton;
    public Button minuteUpButton;
    public Button cancelButton;
    public Button confirmButton;

    public override PopupController CreateController() {
        return new SetTimerPopupController();
    }

    /// <summary>
    /// Left empty because SetTimerPopupController adds all the button listeners itself.
    /// </summary>
    public override void Initialize() {
    }
}
