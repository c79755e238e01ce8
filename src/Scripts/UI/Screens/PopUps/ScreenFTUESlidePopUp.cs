/*
 * Steps the player through tutorial slides, one for each entry in titles and descriptions. The
 * back and forward buttons move a shared screen index, and ResetScreen redraws text, art and
 * button visibility after each move. Slides with sprites play them as a looping animation driven
 * by Update, and other slides show the advisor image. Finishing goes through the inherited done
 * button, which the optional close button also triggers.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FTUESlidePopupView : StaticPopupView {
	public string[] titles;
	public string[] descriptions;
	public SpriteArray[] images;
	public Image advisorImage;
	public Image tutorialImage;
	public Button closeButton;
	public TMP_Text titleText;
	public TMP_Text descriptionText;
	public Button backButton;
	public Button forwardButton;
	public Button fullForwardButton;

	int currentScreen;
	Sprite[] currentImages;
	int currentImage;
	float lastImage;

	public override PopupController CreateController() {
		return new StaticPopupController();
	}

	public override void Initialize() {
		if (titles.Length != descriptions.Length) {
			Debug.LogError("[FTUESlidePopupView] length of both titles and descriptions must be equal");
		}
		if (closeButton != null) {
			closeButton.onClick.AddListener(() => {
				doneButton.onClick.Invoke();
			});
		}

		backButton.onClick.AddListener(() => {
			if (currentScreen > 0) {
				currentScreen--;
				ResetScreen();
			}
		});
		forwardButton.onClick.AddListener(() => {
			if (currentScreen < titles.Length-1) {
				currentScreen++;
				ResetScreen();
			} else if (currentScreen == titles.Length-1) {
				doneButton.onClick.Invoke();
			}
		});
		fullForwardButton.onClick.AddListener(() => {
			if (currentScreen < titles.Length-1) {
				currentScreen++;
				ResetScreen();
			} else if (currentScreen == titles.Length-1) {
				doneButton.onClick.Invoke();
			}
		});

		currentScreen = 0;
		ResetScreen();
	}

	private void Update() {
		if (currentImages != null && Time.time - lastImage > 0.8f) {
			// Advances before drawing, so after ResetScreen shows frame 0 each later frame appears
			// about 0.8 seconds after the last; with three sprites the order is 0, 1, 2, 0.
			currentImage = (currentImage + 1) % currentImages.Length;
			tutorialImage.sprite = currentImages[currentImage];
			lastImage = Time.time;
		}
	}

	private void ResetScreen() {
		titleText.text = titles[currentScreen];
		descriptionText.text = descriptions[currentScreen];
		// Image sets are optional per slide: an index past the end of images, or an empty set,
		// falls back to the advisor image and clears currentImages so Update stops animating.
		if (currentScreen < images.Length && images[currentScreen].images.Length > 0) {
			advisorImage.gameObject.SetActive(false);
			tutorialImage.gameObject.SetActive(true);
			currentImages = images[currentScreen].images;
			tutorialImage.sprite = currentImages[0];
			lastImage = Time.time;
		} else {
			advisorImage.gameObject.SetActive(true);
			tutorialImage.gameObject.SetActive(false);
			currentImages = null;
		}

		// With three slides, slide 0 shows only fullForward, slide 1 shows back and forward, and
		// slide 2 shows back and done.
		backButton.gameObject.SetActive(currentScreen > 0);
		forwardButton.gameObject.SetActive(currentScreen < titles.Length-1 && currentScreen > 0);
		fullForwardButton.gameObject.SetActive(currentScreen == 0);
		doneButton.gameObject.SetActive(currentScreen == titles.Length - 1);
	}

}
