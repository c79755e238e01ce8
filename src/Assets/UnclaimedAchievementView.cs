/*
 * Shows one achievement card and animates its scale. Setup fills the title, description, reward
 * and a progress slider, then sets the header colours and which of the claim button, description
 * and tick are visible for the claimed, completed or incomplete state. Setup also creates the
 * ValueAnimator that drives the scale, and Update copies its value into the transform while it
 * animates. Hide queues a shrink to zero, and once that animation stops, Update calls the supplied
 * onDestroy callback. Setup must run before Hide, because Hide uses the animator that Setup
 * creates.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class UnclaimedAchievementView : MonoBehaviour {
	
	public string achievementId { get; private set; }
	
	public Action onClaimButtonCallback;
	public Action onDestroy;
	
	ValueAnimator scaleAnimator;
	
	public Color claimedColor;
	public Color darkClaimedColor;
	public Color textClaimedColor;

	public Color completedColor;
	public Color darkCompletedColor;

	public Color imcompleteColor;
	public Color darkImcompleteColor;

	public Image leftHeaderImage;
	public Image rightHeaderImage;
	public TMP_Text titleText;
	public TMP_Text progressText;
	public Slider progressSlider;
	public Image tickImage;
	public TMP_Text descriptionText;
	public TMP_Text rewardText;
	public Button claimButton;
	
	bool hiding;
	
	public void Setup(bool animate, string achievementId, string title, string description, int progress, int totalProgress, int rewardCount, bool completed, bool claimed, Action claimCallback) {
		scaleAnimator = ValueAnimator.Create(gameObject, 1);
		if (animate) {
			scaleAnimator.SetValue(0);
			scaleAnimator.QueueAnimation(1, 0.5f, 0);
			// Applying the scale here makes the card start at the animator's current value before
			// the first Update.
			transform.localScale = Vector3.one * scaleAnimator.value;
		}

		this.achievementId = achievementId;
		this.titleText.text = title;
		// For example, progress 3 and totalProgress 5 give the text "3/5" and a slider at 3 of a
		// maximum of 5.
		this.progressText.text = progress + "/" + totalProgress;
		this.progressSlider.maxValue = totalProgress;
		this.progressSlider.value = progress;
		this.descriptionText.text = description;
		this.rewardText.text = rewardCount.ToString();
		
		// Claimed is tested first, so a card that is both claimed and completed gets the claimed
		// colours and no claim button.
		if (claimed) {
			leftHeaderImage.color = claimedColor;
			rightHeaderImage.color = darkClaimedColor;
			claimButton.gameObject.SetActive(false);
			titleText.color = textClaimedColor;
		} else if (completed) {
			leftHeaderImage.color = completedColor;
			rightHeaderImage.color = darkCompletedColor;
			descriptionText.gameObject.SetActive(false);
			claimButton.gameObject.SetActive(true);
			if (claimCallback != null) {
				claimButton.onClick.AddListener(() => claimCallback());
			}
		} else {
			leftHeaderImage.color = imcompleteColor;
			rightHeaderImage.color = darkImcompleteColor;
			claimButton.gameObject.SetActive(false);
			tickImage.gameObject.SetActive(false);
		}
	}

	public void Hide(Action onDestroy) {
		this.onDestroy = onDestroy;
		// Clearing the queue drops any pending grow, so the shrink to zero starts next.
		scaleAnimator.ClearQueue();
		scaleAnimator.QueueAnimation(0, 0.5f, 0);
		hiding = true;
	}
	
	void Update() {
		if (scaleAnimator != null) {
			if (scaleAnimator.isAnimating) {
				transform.localScale = Vector3.one * scaleAnimator.value;
			} else if (hiding) {
				// this is here, so animations can play through before destroying
				if (onDestroy != null) {
					onDestroy();
				}
			}
		}
	}

	/// <summary>
	/// Swaps the claim button back for the description, undoing the completed-state layout.
	/// </summary>
	public void DisableClaim() {
		claimButton.gameObject.SetActive(false);
		descriptionText.gameObject.SetActive(true);
	}

}
