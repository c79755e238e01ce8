/*
 * Chains the signup popup into the privacy policy popup. It ends early if signup is cancelled, and
 * ends after the policy popup closes.
 */
using UnityEngine;

public class SignupPopupStory : PopupStory {

	public override GameObject GetStartPopup ()
    {
		return store.signupLogin;
	}

	public override void OnHidePopup (PopupView view, int result)
	{
        if (view is SignupPopupView) {
            // Any result other than CANCEL_RESULT counts as success and moves on to the privacy
            // policy.
            if (result == SignupPopupView.CANCEL_RESULT) {
                End (); 
            } else {
                ShowPopup (store.privacyPolicyPopup);
            }
        } else if (view is PrivacyPolicyPopupView) {
            End ();
        }
	}
}
