/*
 * Shows a two-page signup form: page one for username and email, page two for password and
 * confirmation. Clicks become C# events for a controller. Show methods let the controller switch
 * pages, show errors and toggle spinners. Most error methods call ResetError first so only one
 * message shows at a time, and editing or selecting fields clears errors. Initialize connects the
 * buttons and fields and ends by showing page one.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SignupPopupView : PopupView
{
	/// <summary>
	/// Static, so it applies to every signup popup shown after it is set. Initialize reads it only
	/// once.
	/// </summary>
	public static bool disableCancel;

    public const int CANCEL_RESULT = 0;
    public const int SIGNUP_RESULT = 1;

    public event Action onCloseClick;
	public event Action onBackClick;
    public event Action onNextClick;
    public event Action<string, string, string, string> onSignupClick;

	/// <summary>
	/// The password helper is tinted with these instead of showing a separate password-length
	/// message.
	/// </summary>
	public Color passwordIncorrectColor;
	public Color passwordCorrectColor;

	public Button closeButton1;
	public Button closeButton2;
    public Button backButton;

	public GameObject popupGO1;
	public GameObject popupGO2;

	/// <summary>
	/// One spinner per page. Both are toggled together, so the visible page always shows the right
	/// state.
	/// </summary>
	public GameObject spinner1;
	public GameObject spinner2;

	public TMP_Text usernameErrorText;
	public TMP_InputField usernameField;
    public TMP_Text emailErrorText;
    public TMP_InputField emailField;

    public TMP_Text passwordErrorText;
	public TMP_Text passwordHelperText;
    public TMP_InputField passwordField;
	public TMP_InputField confirmPasswordField;

	public Button nextButton;
	public Button signupButton;

    public override PopupController CreateController ()
    {
        return new SignupPopupController ();
    }

    public override void Initialize ()
    {
		// Only hides the close buttons. Their listeners are still attached below.
		if (disableCancel) {
			closeButton1.gameObject.SetActive (false);
			closeButton2.gameObject.SetActive (false);
		}

		closeButton1.onClick.AddListener (() => {
            if (onCloseClick != null) {
                onCloseClick ();
            }
        });
		closeButton2.onClick.AddListener (() => {
			if (onCloseClick != null) {
				onCloseClick ();
			}
		});
		backButton.onClick.AddListener (() => {
			if (onBackClick != null) {
				onBackClick ();
			}
		});
		nextButton.onClick.AddListener (() => {
			if (onNextClick != null) {
				onNextClick ();
			}
		});
		// Carries email, username, password and confirmation, in the order HandleSignupClick
		// expects.
		signupButton.onClick.AddListener (() => {
			if (onSignupClick != null) {
				onSignupClick (emailField.text, usernameField.text, passwordField.text, confirmPasswordField.text);
			}
		});

		passwordField.onValueChanged.AddListener (_ => ResetError ());
		confirmPasswordField.onValueChanged.AddListener (_ => ResetError ());
        // The username field clears errors when it is selected rather than on each edit, unlike
        // the other fields.
        usernameField.onSelect.AddListener (_ => ResetError ());
		emailField.onValueChanged.AddListener (_ => ResetError ());

		ShowPopup1 ();
    }

	/// <summary>
	/// Also hides page-one errors, so going back from page two starts clean.
	/// </summary>
	public void ShowPopup1 ()
	{
		popupGO1.SetActive (true);
		popupGO2.SetActive (false);

		usernameErrorText.gameObject.SetActive (false);
        emailErrorText.gameObject.SetActive (false);

        usernameField.Select ();
	}

	public void ShowPopup2 ()
	{
		popupGO1.SetActive (false);
		popupGO2.SetActive (true);

		passwordErrorText.gameObject.SetActive (false);

        passwordField.Select ();
	}

	/// <summary>
	/// Resets all error texts and then only recolours the helper line; no error text is shown.
	/// </summary>
	public void ShowInvalidPasswordError ()
	{
		ResetError ();
		passwordHelperText.color = passwordIncorrectColor;
	}

    /// <summary>
    /// Shown on both pages, since this can come from the availability check or from the final
    /// signup.
    /// </summary>
    public void ShowUsernameDuplicateError ()
    {
		ResetError ();
        usernameErrorText.gameObject.SetActive (true);
        passwordErrorText.gameObject.SetActive (true);
		usernameErrorText.text = "Username or email already used";
        passwordErrorText.text = "Username or email already used";
    }

	public void ShowUsernameIncorrectLengthError ()
	{
		ResetError ();
		usernameErrorText.gameObject.SetActive (true);
		// The text reads "Username must be between 3 and 16 characters".
		usernameErrorText.text = "Username must be between " + 3 + " and " + 16 + " characters";
	}

	public void ShowUsernameIncorrectFormatError ()
	{
		ResetError ();
		usernameErrorText.gameObject.SetActive (true);
		usernameErrorText.text = "Username must only contain letters, numbers and _";
	}

	public void ShowDifferentPasswordError ()
	{
		ResetError ();
		passwordErrorText.gameObject.SetActive (true);
		passwordErrorText.text = "Password not the same";
	}

    public void ShowCheckAvailableUnknownError ()
    {
		ResetError ();
		usernameErrorText.gameObject.SetActive (true);
        usernameErrorText.text = "Invalid username or email";
    }

    public void ShowLoginFailedError ()
    {
		ResetError ();
		passwordErrorText.gameObject.SetActive (true);
        passwordErrorText.text = "Signup succeeded but we couldn't log you in";
    }

    public void ShowSignupUnknownError ()
    {
		ResetError ();
		passwordErrorText.gameObject.SetActive (true);
        passwordErrorText.text = "Failed to create account";
    }

    /// <summary>
    /// Also restores the helper colour that ShowInvalidPasswordError changed.
    /// </summary>
    private void ResetError ()
    {
        usernameErrorText.gameObject.SetActive (false);
		emailErrorText.gameObject.SetActive (false);
        passwordErrorText.gameObject.SetActive (false);
		passwordHelperText.color = passwordCorrectColor;
    }

	public void ShowSpinner ()
	{
		spinner1.SetActive (true);
		spinner2.SetActive (true);
	}

	public void HideSpinner ()
	{
		spinner1.SetActive (false);
		spinner2.SetActive (false);
	}
}
