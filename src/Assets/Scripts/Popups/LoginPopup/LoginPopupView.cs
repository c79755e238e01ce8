/*
 * Shows the login form together with a password-reset panel. Button clicks are turned into C#
 * events carrying the current field text for a controller to handle. Show/Hide methods let the
 * controller show errors, the reset panel and success states. Editing a field hides the matching
 * error messages. Initialize must run before any of this works, since it connects the buttons and
 * fields and hides the error texts.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoginPopupView : PopupView
{
    /// <summary>
    /// Values written to result so the controller and its story can tell how the popup closed.
    /// </summary>
    public const int CANCEL_RESULT = 0;
    public const int LOGIN_RESULT = 1;

    /// <summary>
    /// Carries email, then password, read from the fields at click time.
    /// </summary>
    public event Action<string, string> onLoginClick;
    public event Action onCloseClick;

	/// <summary>
	/// Carries the reset code, email and new password, in that order.
	/// </summary>
	public event Action<string, string, string> onResetPasswordClick;
	public event Action<string> onRequestPasswordReset;
	
    public TMP_Text emailErrorText;
    public TMP_InputField emailField;
    public TMP_Text passwordErrorText;
    public TMP_InputField passwordField;
    public GameObject spinner;

	[Header("Reset")]
	public GameObject resetGO;
	public TMP_Text resetErrorText;
	public TMP_InputField resetCodeField;
	public TMP_InputField resetEmailField;
	public TMP_InputField resetPasswordField;
	public GameObject resetSuccessGO;

	[Header("Buttons")]
	public Button closeButton;
	public Button forgetPasswordButton;
	public Button loginButton;
	public Button resetPasswordButton;
	public Button dismissResetButton;
	public Button closeResetButton;

    public override PopupController CreateController ()
    {
        return new LoginPopupController ();
    }

    /// <summary>
    /// Each button handler checks for a subscriber first, so a click with no controller attached
    /// does nothing.
    /// </summary>
    public override void Initialize ()
    {
        closeButton.onClick.AddListener (() => {
            if (onCloseClick != null) {
                onCloseClick ();
            }
        });
		// Asking for a reset sends the email typed in the login form, not the reset panel's email
		// field.
		forgetPasswordButton.onClick.AddListener (() => {
			if (onRequestPasswordReset != null) {
				onRequestPasswordReset (emailField.text);
			}
		});
        loginButton.onClick.AddListener (() => {
            if (onLoginClick != null) {
                onLoginClick (emailField.text, passwordField.text);
            }
        });

		resetPasswordButton.onClick.AddListener (() => {
			if (onResetPasswordClick != null) {
				onResetPasswordClick (resetCodeField.text, resetEmailField.text, resetPasswordField.text);
			}
		});
		// Both dismiss buttons close the reset panel and its success state the same way.
		dismissResetButton.onClick.AddListener (HideReset);
		closeResetButton.onClick.AddListener (HideReset);

        emailField.Select ();

		// Any edit to the login fields hides both login error texts. Edits to the reset fields
		// hide only the reset error.
		emailField.onValueChanged.AddListener (_ => ResetError ());
        passwordField.onValueChanged.AddListener (_ => ResetError ());
		resetCodeField.onValueChanged.AddListener (_ => HidePasswordResetError ());
		resetEmailField.onValueChanged.AddListener (_ => HidePasswordResetError ());
		resetPasswordField.onValueChanged.AddListener (_ => HidePasswordResetError ());

		emailErrorText.gameObject.SetActive (false);
		passwordErrorText.gameObject.SetActive (false);
		resetErrorText.gameObject.SetActive (false);
    }

    /// <summary>
    /// Both messages use the email error text and hide the password one, so only one login error
    /// shows at a time.
    /// </summary>
    public void ShowInvalidLoginError ()
    {
        emailErrorText.gameObject.SetActive (true);
        passwordErrorText.gameObject.SetActive (false);
        emailErrorText.text = "Incorrect email or password";
    }

    public void ShowUnknownError ()
    {
		emailErrorText.gameObject.SetActive (true);
		passwordErrorText.gameObject.SetActive (false);
        emailErrorText.text = "Could not sign in";
    }

    private void ResetError ()
    {
        emailErrorText.gameObject.SetActive (false);
        passwordErrorText.gameObject.SetActive (false);
    }

	public void ShowUnknownEmailError ()
	{
		emailErrorText.gameObject.SetActive (true);
		emailErrorText.text = "Unrecognized email";
	}

	public void ShowUnknownEmailForResetError ()
	{
		emailErrorText.gameObject.SetActive (true);
		emailErrorText.text = "Forgotten password:\nUnrecognized email";
	}

	public void ShowPasswordResetError ()
	{
		resetErrorText.gameObject.SetActive (true);
		resetErrorText.text = "Failed to reset password";
	}

	private void HidePasswordResetError ()
	{
		resetErrorText.gameObject.SetActive (false);
	}

	/// <summary>
	/// Prefills the reset email with the login email so the user does not have to type it again.
	/// </summary>
	public void ShowReset ()
	{
		resetGO.SetActive (true);
		resetEmailField.text = emailField.text;
	}

	public void ShowResetSuccess ()
	{
		resetSuccessGO.SetActive (true);
	}

	/// <summary>
	/// Hides the success state as well, so reopening the panel does not show an old success.
	/// </summary>
	public void HideReset ()
	{
		resetGO.SetActive (false);
		resetSuccessGO.SetActive (false);
	}
}
