/// <summary>
/// Drives the login popup. It handles the view's login and cancel clicks and sends credentials to
/// stateManager.LogIn. The result comes back in HandleLogin, which either closes the popup with
/// LOGIN_RESULT or shows an error. A requestLock flag blocks a second login and blocks cancelling
/// while a request is pending. The two password-reset events go straight to the player API and
/// report back through the view.
/// </summary>
public class LoginPopupController : PopupController
{
    LoginPopupView view;

    /// <summary>
    /// Set when a login request starts and cleared in HandleLogin after any outcome.
    /// </summary>
    private bool requestLock = false;

    public override void Initialize (PopupView popupView)
    {
        view = popupView as LoginPopupView;

        view.onLoginClick += HandleLoginClick;
        view.onCloseClick += HandleCancelClick;

		view.onResetPasswordClick += HandleResetPassword;
		view.onRequestPasswordReset += HandleRequestResetPassword;

        // The spinner starts hidden. It is shown only while a login request is pending.
        view.spinner.SetActive (false);
    }

    private void HandleLoginClick (string email, string password)
    {
		if (requestLock) {
			return;
		}

        requestLock = true;
        view.spinner.SetActive (true);

        stateManager.LogIn (email, password, HandleLogin);
    }

    private void HandleCancelClick ()
    {
        // Cancelling is ignored while a login is pending, so End is not called before the callback
        // arrives.
        if (requestLock) {
            return;
        }

        view.result = LoginPopupView.CANCEL_RESULT;
        End ();
    }

    private void HandleLogin (LogInError error)
    {
        switch (error) {
        case (LogInError.NONE):
            view.result = LoginPopupView.LOGIN_RESULT;
            End ();
            break;
        case (LogInError.INVALID_LOGIN):
            view.ShowInvalidLoginError ();
            break;
        case (LogInError.UNKNOWN_ERROR):
            view.ShowUnknownError ();
            break;
        }

        // Unlocks after every error value, including any that no case lists, so the user can try
        // again.
        requestLock = false;
        view.spinner.SetActive (false);
    }

    private void HandleResetPassword (string code, string email, string password){
        // The view's field order is code, email, password. The API call takes email, password,
        // code.
        PRISAREN.API.PlayerResource.ChangePassword (email, password, code, MainManager.instance,
            ()=> view.ShowResetSuccess(),
            (PRISAREN.API.APIError err) => view.ShowPasswordResetError()
        );
    }

    private void HandleRequestResetPassword (string email){
        PRISAREN.API.PlayerResource.SendForgotPasswordEmail (email, MainManager.instance,
            view.ShowReset,
            (PRISAREN.API.APIError err) => view.ShowUnknownEmailForResetError()
        );
    }
}
