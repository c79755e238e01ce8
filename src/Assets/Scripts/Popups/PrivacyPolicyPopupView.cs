/*
 * Forwards the privacy popup's two button clicks to delegates that its controller assigns.
 */
using System;
using UnityEngine.UI;

public class PrivacyPolicyPopupView : PopupView {

    /// <summary>
    /// These are plain public delegates rather than events, so any code holding the view can
    /// replace or invoke them directly.
    /// </summary>
    public Action onDone;
    public Action onPrivacyPolicy;
    public Button button;
    public Button privacyButton;

    public override PopupController CreateController() {
        return new PrivacyPolicyPopupController();
    }

    public override void Initialize() {
        button.onClick.AddListener(() => {
            if (onDone != null) {
                onDone();
            }
        });

        privacyButton.onClick.AddListener(() => {
            if (onPrivacyPolicy != null) {
                onPrivacyPolicy();
            }
        });
    }

}
