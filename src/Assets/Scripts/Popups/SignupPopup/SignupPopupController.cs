/// <summary>
/// Runs the two-step signup popup. The first step sends email and username to
/// stateManager.CheckSignup and moves to the password step if they are accepted. The second step
/// checks the passwords locally, then calls stateManager.SignUp and closes the popup with
/// SIGNUP_RESULT on success. Error values are mapped to the view's error messages. A requestLock
/// flag blocks closing and a second signup while a signup request is pending.
/// </summary>
public class SignupPopupController : PopupController {

    SignupPopupView view;

    private bool requestLock = false;

    public override void Initialize (PopupView popupView)
    {
        view = popupView as SignupPopupView; 

        view.onCloseClick += HandleCloseClick;
		// Going back needs no server call, so the view's own page switch is used directly.
		view.onBackClick += view.ShowPopup1;
        view.onNextClick += HandleNextClick;

        view.onSignupClick += HandleSignupClick;
    }

    private void HandleCloseClick ()
    {
        if (requestLock) {
            return;
        }

        view.result = SignupPopupView.CANCEL_RESULT;
        End ();
    }

    private void HandleNextClick ()
    {
        // The availability check leaves requestLock unchanged. Only the spinner marks it as
        // pending.
        view.ShowSpinner ();

        stateManager.CheckSignup (
            view.emailField.text,
			view.usernameField.text,
            err => {
				// The check's answer may arrive when no view is set. In that case the response is
				// dropped.
				if (this.view == null) {
					return;
				}
                switch (err) {
                case (SignUpError.NONE):
                    view.ShowPopup2 ();
                    break;
                case (SignUpError.USERNAME_DUPLICATE):
                    view.ShowUsernameDuplicateError ();
                    break;
				case (SignUpError.INCORRECT_USERNAME_LENGTH):
					view.ShowUsernameIncorrectLengthError ();
					break;
				case (SignUpError.INCORRECT_USERNAME_FORMAT):
					view.ShowUsernameIncorrectFormatError ();
					break;
                case (SignUpError.INVALID_LOGIN):
                    view.ShowSignupUnknownError ();
					break;
                case (SignUpError.PASSWORD_TOO_SHORT):
                    view.ShowInvalidPasswordError();
                    break;
                case (SignUpError.UNKNOWN_ERROR):
                    view.ShowCheckAvailableUnknownError ();
                    break;
                }
                // The spinner is hidden after any error value, including any that no case lists.
                view.HideSpinner ();
            }
        );
    }

	private void HandleSignupClick (string email, string username, string password, string confirmPassword)
    {
		if (requestLock) {
			return;
		}

		// Mismatched passwords are rejected before the length check, so a mismatch always shows
		// its own message.
		if (password != confirmPassword) {
			view.ShowDifferentPasswordError ();
			return;
		}

		// Example: "abc1234" (7 characters) is rejected here without a request; "abc12345" (8)
		// passes.
		if (password.Length < 8) {
			view.ShowInvalidPasswordError ();
			return;
		}

        requestLock = true;
        view.ShowSpinner ();

        stateManager.SignUp (email, password, username, HandleSignup);
    }

    /// <summary>
    /// Same unlock-after-any-result pattern as the availability check, but only SignUpError.NONE
    /// closes the popup.
    /// </summary>
    private void HandleSignup (SignUpError err)
    {
        switch (err) {
        case (SignUpError.NONE):
			view.result = SignupPopupView.SIGNUP_RESULT;
            End (); 
			break;
        case (SignUpError.USERNAME_DUPLICATE):
            view.ShowUsernameDuplicateError ();
            break;
        case (SignUpError.INVALID_LOGIN):
			view.ShowSignupUnknownError ();
			break;
        case (SignUpError.PASSWORD_TOO_SHORT):
            view.ShowInvalidPasswordError();
            break;
        case (SignUpError.LOGIN_FAILED):
            view.ShowLoginFailedError ();
            break;
        case (SignUpError.UNKNOWN_ERROR):
            view.ShowSignupUnknownError ();
            break;
        }

        requestLock = false;
        view.HideSpinner ();
    }
}
