using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OnBoardingView : RAEMonoBehaviour {
	public static GameObject CACHE_locationGO;

	public TMP_Text topIndicationText;
	public Button doneButton;
	public Button largeDoneButton;
	public TMP_Text doneButtonText;
	public TMP_Text largeDoneButtonText;
	public Button cancelButton;
	public TMP_Text indicationText;
	private string indication;
	public RectTransform bottomRect;
	public RectTransform topRect;
	public Button locationButton;
	private ValueAnimator positionAnimator;
	private float lastIndicationTime;

	private float height {
		get { return bottomRect.rect.height; }
	}
	
	/// <summary>
	/// Initializes the tutorial view
	/// </summary>
	public void Initialize() {
		positionAnimator = ValueAnimator.Create(gameObject, 0);
		doneButton.onClick.AddListener(() => {
			if (onDoneClick != null) {
				onDoneClick();
			}
		});
		largeDoneButton.onClick.AddListener(() => {
			if (onDoneClick != null) {
				onDoneClick();
			}
		});
		cancelButton.onClick.AddListener(() => {
			if (onCancelClick != null) {
				onCancelClick();
			}
		});
		locationButton.onClick.AddListener(() => {
			uiManager.CenterOnLatLon(locationManager.lat, locationManager.lon, true);
		});
		CACHE_locationGO = locationButton.gameObject;

		indicationText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Called each frame
	/// </summary>
	private void Update() {
		if (positionAnimator.isAnimating) {
			// The animator value 0 puts both panels one bottomRect height off-screen (bottom down,
			// top up), and 1 puts them in place. With a height of 200 and a value of 0.5, the
			// offsets are -100 and 100.
			bottomRect.anchoredPosition = new Vector2(0,(positionAnimator.value-1)*height);
			topRect.anchoredPosition = new Vector2(0,(1-positionAnimator.value)*height);
		}
		// The indication stays visible for 1.7 seconds after the last SetIndicationText call, and
		// its text is re-applied every frame while shown.
		if (Time.time - lastIndicationTime > 1.7f) {
			indicationText.gameObject.SetActive(false);
		} else {
			indicationText.gameObject.SetActive(true);
			indicationText.text = indication;
		}
	}

	/// <summary>
	/// Shows the cancel button (and the confirm button if showCancelButton, shows the largeDone button if !showCancelButton)
	/// </summary>
	public void ShowCancelButton(bool showCancelButton) {
		cancelButton.gameObject.SetActive(showCancelButton);
		largeDoneButton.gameObject.SetActive(!showCancelButton);
		doneButton.gameObject.SetActive(showCancelButton);
	}

	/// <summary>
	/// Show it animating
	/// </summary>
	public void Show(bool appear) {
		// Dropping queued steps stops an earlier Hide from running after this Show.
		positionAnimator.ClearQueue();
		if (appear) {
			// Appearing snaps both panels off-screen and the value to 0 so the slide starts from
			// hidden. Otherwise it animates from wherever it currently is.
			bottomRect.anchoredPosition = new Vector2(0,-height);
			topRect.anchoredPosition = new Vector2(0,height);
			positionAnimator.SetValue(0);
		}
		positionAnimator.QueueAnimation(1,1,0);
	}

	/// <summary>
	/// Hide it animating
	/// </summary>
	public void Hide() {
		positionAnimator.ClearQueue();
		positionAnimator.QueueAnimation(0,1, 0);
	}

	/// <summary>
	/// Shows the done button that matches the cancel button visibility
	/// </summary>
	public void ShowMainButton() {
		// The cancel button's own active flag decides which done button is shown.
		if (cancelButton.gameObject.activeSelf) {
			doneButton.gameObject.SetActive(true);
			largeDoneButton.gameObject.SetActive(false);
		} else {
			doneButton.gameObject.SetActive(false);
			largeDoneButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Hides the main button.
	/// </summary>
	public void HideMainButton() {
		doneButton.gameObject.SetActive(false);
		largeDoneButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the button text
	/// </summary>
	public void SetButtonText(string text) {
		// A null or empty text is passed through unchanged, since calling ToUpper on null would
		// throw.
		var newText = string.IsNullOrEmpty(text) ? text : text.ToUpper();
		doneButtonText.text = newText;
		largeDoneButtonText.text = newText;
	}

	/// <summary>
	/// Sets the indication text, which is shown for a while
	/// </summary>
	public void SetIndicationText(string text) {
		indication = text;
		lastIndicationTime = Time.time;
	}

	/// <summary>
	/// Removes the indication in case it was visible
	/// </summary>
	public void HideIndication() {
		indicationText.gameObject.SetActive(false);
		// Setting the time to negative infinity keeps the Update check past 1.7 seconds, so the
		// next frame does not turn the text back on.
		lastIndicationTime = float.NegativeInfinity;
	}

	/// <summary>
	/// Hides the cancel button
	/// </summary>
	public void HideCancelButton() {
		cancelButton.gameObject.SetActive(false);
	}

	public void ShowTopIndication() {
		topIndicationText.gameObject.SetActive(true);
	}

	public void HideTopIndication() {
		topIndicationText.gameObject.SetActive(false);
	}

	public event Action onDoneClick;
	public event Action onCancelClick;
}
