/*
 * Shows a rating prompt whose view turns button clicks into actions for the controller. Close ends
 * the popup, rate asks for a store review and then ends it, and feedback requests an email but
 * leaves the popup open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PleaseRatePopupController : PopupController {
	public const string RATE_POPUP_HAS_BEEN_REQUESTED = "RATE_POPUP_HAS_BEEN_REQUESTED";

	public PleaseRatePopupController () {}

	public static bool HasAlreadyBeenShown () {
		// GetInt returns 0 for a missing key, so a fresh install reads as not yet shown.
		return PlayerPrefs.GetInt(RATE_POPUP_HAS_BEEN_REQUESTED) == 1;
	}

	public override void Initialize (PopupView popupView) {
		base.Initialize(popupView);
		var view = popupView as PleaseRatePopupView;
		view.onCloseClick += HandleCloseClick;
		view.onRateClick += HandleRateClick;
        view.onFeedbackClick += HandleFeedbackClick;
		// The flag is written as soon as the popup is initialized, not when the player rates, so
		// HasAlreadyBeenShown returns true after any display.
		PlayerPrefs.SetInt(RATE_POPUP_HAS_BEEN_REQUESTED, 1);
	}

	void HandleCloseClick () {
		End();
	}

	void HandleRateClick () {
		RatingUtility.RequestStoreReview();
		End();
	}

    void HandleFeedbackClick () {
        FeedbackEmailUtility.RequestFeedbackEmail( currentPlayer, stateManager.worldState.economy );
    }
}

public class PleaseRatePopupView : PopupView {
	public Action onCloseClick;
	public Action onRateClick;
    public Action onFeedbackClick;
	public Button closeButton;
	public Button rateButton;
    public Button feedbackButton;

	public override PopupController CreateController () {
		return new PleaseRatePopupController();
	}

	public override void Initialize () {
		closeButton.onClick.AddListener(() => {
			onCloseClick();
		});
		rateButton.onClick.AddListener(() => {
			onRateClick();
		});
        feedbackButton.onClick.AddListener(() => {
            onFeedbackClick();
        });
	}
}
