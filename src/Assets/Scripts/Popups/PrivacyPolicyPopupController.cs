/*
 * Ends the privacy popup when its view raises Done, and opens the legal page through
 * Application.OpenURL when the policy button is pressed.
 */
using UnityEngine;

public class PrivacyPolicyPopupController : PopupController {

    public override void Initialize(PopupView popupView) {
        // The `as` cast gives null for any other view type, so the subscriptions below would then
        // throw.
        var view = (popupView as PrivacyPolicyPopupView);
        view.onDone += HandleDone;
        view.onPrivacyPolicy += HandlePrivacyPolicy;
    }

    void HandleDone() {
        End();
    }

    void HandlePrivacyPolicy() {
        Application.OpenURL("http://www.game-site.example/legal/");
    }

}
