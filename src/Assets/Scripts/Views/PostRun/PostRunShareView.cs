/*
 * Builds a share screen for a finished run and shares a cropped screenshot of it. Setup wires both
 * share buttons and the close button, and picks the plain or the extra-gem footer and square from
 * the run's crate count. A share click starts one coroutine at a time. It hides the UI, captures
 * the screen, polls until the image file loads, crops a square between header and footer, shows
 * that square, saves it over the same path and hands the path to the share manager. Destroy must
 * be called to tear down any running coroutine, the spinner and the cropped texture.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using TMPro;

namespace PRISAREN.Views.PostRun {
	public class PostRunShareView : PRISARENMonoBehaviour {

		public Button closeButton;
		public Image runImage;
		public GameObject uiGO;
		public GameObject normalFooter;
		public GameObject extraGemFooter;
		public GameObject normalSquare;
		public GameObject extraGemSquare;

		public Button shareButton;
		public Button shareButton2;

		public TMP_Text gemText;
		public TMP_Text extraGemText;
		public RectTransform extraGemTextRect;
		public GameObject gemGO;

		public TMP_Text descriptionText;

		public event Action onCloseClick;
		public event Action<bool> onDoneClick;

		private bool hasShared;
		private System.Collections.IEnumerator shareRoutine;

		private int spinnerId;

		private bool bigFooter;

		private Texture2D runTexture;

		public void Setup(RunSummaryModel run) {
			this.shareButton.onClick.AddListener(Share);
			this.shareButton2.onClick.AddListener(Share);
			// Reports whether a share has completed, so the caller can react to a shared run.
			this.closeButton.onClick.AddListener(delegate() {
				if (onDoneClick != null)
					onDoneClick(hasShared);
			});

			// The big footer is taller, so the crop in ShareRoutine cuts 250 instead of 85 pixels
			// from the bottom.
			bigFooter = run.crateCount > 0;

			if (bigFooter) {
				extraGemFooter.SetActive (true);
				normalFooter.SetActive (false);
				extraGemSquare.SetActive (true);
				normalSquare.SetActive (false);
				this.gemText.text = run.crateCount.ToString ();
				// Shows the tripled amount, e.g. 4 crates gives "4" and "12".
				this.extraGemText.text = (run.crateCount * 3).ToString();
			} else {
				extraGemFooter.SetActive (false);
				normalFooter.SetActive (true);
				extraGemSquare.SetActive (false);
				normalSquare.SetActive (true);
			}
		}

		public void Destroy() {
			// in case destroyed while in shareRoutine
			if(this.shareRoutine != null)
				StopCoroutine(shareRoutine); 
			// Textures created at runtime are not freed with the GameObject, so the cropped
			// texture is destroyed explicitly first.
			uiManager.foregroundPopup.HidePopup(spinnerId);
			GameObject.Destroy(runTexture);
			GameObject.Destroy(this.gameObject);
		}

		private void Share () {
			// A non-null routine means a share is in progress, so repeat clicks are ignored until
			// ShareRoutine clears it.
			if (this.shareRoutine != null)
				return;
			
			this.shareRoutine = this.ShareRoutine ();
			StartCoroutine (this.shareRoutine);
		}


		private IEnumerator ShareRoutine() {
			// The UI is hidden before the capture so it does not appear in the screenshot.
			this.uiGO.SetActive (false);
			ScreenCapUtility.CreateScreenCap ();

			yield return new WaitForSeconds (.3f);
			spinnerId = uiManager.foregroundPopup.ShowPopup (store.spinnerPopup, null, true);

			bool loading = true;

			// The capture is written asynchronously, so this polls every half second until the
			// file loads.
			while (loading) {
				yield return new WaitForSeconds(.5f);

				Sprite sprite = LoadImageUtility.LoadSprite(ScreenCapUtility.SCREENSHOT_PATH, 100f);
				if (sprite != null) {
					
					Texture2D originalTexture = sprite.texture;
					int squareX, squareY, squareSize;

					CalculateScreenshotBound(originalTexture.width, originalTexture.height, UnityEngine.Screen.height, bigFooter ? 250 : 85, 95, out squareX, out squareY, out squareSize);

					Color[] pixels = originalTexture.GetPixels(squareX, squareY, squareSize, squareSize);
					// The source texture is only needed for its pixels, so it is freed right after
					// they are read.
					GameObject.Destroy(originalTexture);
					Texture2D newTexture = new Texture2D (squareSize, squareSize);
					newTexture.SetPixels (pixels);
					newTexture.Apply ();
					Sprite newSprite = Sprite.Create(newTexture, new Rect(0, 0, squareSize, squareSize), Vector2.zero);

					// Any earlier crop is freed before the new one replaces it.
					GameObject.Destroy(runTexture);
					runTexture = newTexture;
					this.runImage.sprite = newSprite;
					loading = false;

					// Overwrites the screenshot file with the square crop, so the shared file is
					// the crop.
					LoadImageUtility.SaveTexture(ScreenCapUtility.SCREENSHOT_PATH, newTexture);
				}
			}



			yield return new WaitForSeconds(.5f);

			hasShared = true;
			uiManager.foregroundPopup.HidePopup(spinnerId);
			this.uiGO.SetActive (true);
			// Clearing the routine allows another share.
			this.shareRoutine = null;
			SetAsShared ();
			MainManager.shareManager.Share ("My run!", ScreenCapUtility.SCREENSHOT_PATH, "www.app-site.example", string.Empty);
		}

		// Returns the x, y, size of the sqare in pixels
		private void CalculateScreenshotBound (int textureWidth, int textureHeight, int screenHeight, int footerHeight,  int headerHeight, out int x, out int y, out int size) {
			// Header and footer are scaled from screen to texture pixels. For a 1080x1920 texture
			// on a 1920-high screen with footer 85 and header 95, this gives top 95, bottom 85,
			// center 1740. Since 1740 > 1080, the result is x 0, y 85 + 330 = 415, size 1080.
			int ouroffsetTop = (int)(textureHeight * ((float)headerHeight / (float)screenHeight));
			int ouroffsetBottom = (int)(textureHeight * ((float)footerHeight / (float)screenHeight));

			int center = textureHeight - ouroffsetTop - ouroffsetBottom;

			if (center > textureWidth) {
				x = 0;
				// Texture rows start at the bottom, so y counts up from the footer offset.
				y = ouroffsetBottom + ((center - textureWidth) / 2);
				size = textureWidth;
			} else {
				x = (textureWidth - center) / 2;
				y = ouroffsetBottom;
				size = center;
			}
		}

		private void SetAsShared() {
			this.gemGO.SetActive(false);
			this.extraGemTextRect.anchorMax = new Vector2(.5f, .5f);
			this.extraGemTextRect.anchorMin = new Vector2(.5f, .5f);
			this.descriptionText.text = "GEMS TRIPLED!";
		}
	}
}
