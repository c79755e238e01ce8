/*
 * Holds the replay controls, a play/pause button and a skip button, and forwards their clicks as
 * events. It has three display states. Initialize must run before any Show method, because the
 * Show methods use the skip button's text that Initialize looks up. ShowPlay and ShowPause label
 * the skip button SKIP, and ShowPlayback turns it into NEXT with the next colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PostRunReplayView : MonoBehaviour {
	public Color skipButtonColor;
	public Color nextButtonColor;
	public TMP_Text label;
	public Button playPauseButton;
	public Button skipButton; 

	public event System.Action onPlayPauseClick;
	public event System.Action onSkipClick;

	private TMP_Text skipButtonText;

	public Image playPauseImage;

	public void Initialize() {
		playPauseButton.onClick.AddListener (delegate {
			if (onPlayPauseClick != null)
				onPlayPauseClick ();
		});

		skipButton.onClick.AddListener (delegate {
			if (onSkipClick != null)
				onSkipClick();
		});

		skipButtonText = skipButton.GetComponentInChildren<TMP_Text>();
	}

	public void ShowPlayback() {
		skipButtonText.text = "NEXT";
		skipButtonText.color = Color.white;
		skipButton.targetGraphic.color = nextButtonColor;
		// The play/pause button shows the playback sprite here. ShowPlay shows the pause sprite
		// and ShowPause the play sprite.
		playPauseImage.sprite = PrefabStore.store.playbackSprite;
		label.gameObject.SetActive (false);
	}

	public void ShowPlay() {
		skipButtonText.text = "SKIP";
		skipButtonText.color = Color.black;
		skipButton.targetGraphic.color = skipButtonColor;
		playPauseImage.sprite = PrefabStore.store.pauseSprite;
		label.gameObject.SetActive (false);
	}

	/// <summary>
	/// Unlike the other two states, this one leaves the label's visibility unchanged.
	/// </summary>
	public void ShowPause() {
		skipButtonText.text = "SKIP";
		skipButtonText.color = Color.black;
		skipButton.targetGraphic.color = skipButtonColor;
		playPauseImage.sprite = PrefabStore.store.playSprite;
	}

	public void Destroy() {
		Destroy(this.gameObject);
	}
}
