/*
 * Fills in a post-run stats panel whose numbers count up and whose splits are drawn as bars. Setup
 * recomputes splits if their unit differs from the player's, creates one animator per figure, and
 * instantiates a split view per split. Update writes each animating value to its text. The panel's
 * own animator slides it away after Destroy(true), then Update removes the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;

namespace PRISAREN.Views.PostRun {
	public class PostRunRunStatsView : PRISARENMonoBehaviour {
		public Color longestSplitColor;
		public Color shortestSplitColor;
		public Color regularSplitColor;

		public Button button;

		public TMP_Text paceLabel;
		public TMP_Text metricLabel;

		public TMP_Text distanceText;
		public TMP_Text timeText;
		public TMP_Text paceText;
		public TMP_Text calorieText;
		public TMP_Text NoSplitText;

		public GameObject splitsContainer;
		public GameObject splitTemplate;

		private RectTransform rect;

		private ValueAnimator distanceAnimator;
		private ValueAnimator timeAnimator;
		private ValueAnimator paceAnimator;
		private ValueAnimator calorieAnimator;

		private ValueAnimator positionAnimator;

		private const float ANIMATION_DURATION = 2f;

		private bool dead;

		public void Setup(System.Action onDone, RunSummaryModel run) {
			// Stored splits carry their unit, and they are rebuilt from the raw run only when it
			// no longer matches the player's setting.
			if (run.empirialSplits != currentPlayer.useImperial) {
				run.empirialSplits = currentPlayer.useImperial;
				run.splits = SplitCalculator.Calculate (run.actualRun, currentPlayer.useImperial);
			}

			metricLabel.text = currentPlayer.useImperial ? "MI" : "KM";

			button.onClick.AddListener(delegate () {
				// Once Destroy has run, further clicks are ignored.
				if (dead) return;
				onDone.Invoke();
			});

			distanceAnimator = ValueAnimator.Create(this.gameObject, 0);
			timeAnimator = ValueAnimator.Create(this.gameObject, 0);
			paceAnimator = ValueAnimator.Create(this.gameObject, 0);
			calorieAnimator = ValueAnimator.Create(this.gameObject, 0);
			positionAnimator = ValueAnimator.Create (this.gameObject, 0);

			paceLabel.text = currentPlayer.useImperial ? "AVERAGE MILE" : "AVERAGE KILOMETER";

			NoSplitText.text = currentPlayer.useImperial ? "RUN IS UNDER A MILE, \nNO SPLITS" : "RUN IS UNDER A KILOMETER, \nNO SPLITS";

			distanceAnimator.QueueAnimation(currentPlayer.useImperial? run.distanceInMiles : run.distanceInKM, ANIMATION_DURATION, 0, Easing.Exponential.InOut);
			timeAnimator.QueueAnimation (run.duration, ANIMATION_DURATION, 0, Easing.Exponential.InOut);
			// Pace starts from 600 seconds rather than 0. All other animators start at 0.
			paceAnimator.SetValue (600);
			paceAnimator.QueueAnimation(currentPlayer.useImperial? run.imperialPace : run.pace, ANIMATION_DURATION, 0, Easing.Exponential.InOut);
			calorieAnimator.QueueAnimation (run.calloriesBurned, ANIMATION_DURATION, 0, Easing.Exponential.InOut);

			splitTemplate.SetActive(false);
			if (run.splits != null && run.splits.Count > 0) {
				NoSplitText.gameObject.SetActive (false);
				// Sentinels make the first split both the longest and the shortest. Strict
				// comparisons keep the first index on ties.
				float t = -10000;
				float b = 10000;
				int shortestIndex = 0;
				int longestIndex = 0;

				for (var i = 0; i < run.splits.Count; ++i) {
					if (run.splits[i] > t) {
						longestIndex = i;
					}
					if (run.splits[i] < b) {
						shortestIndex = i;
					}
						
					t = Mathf.Max (run.splits [i], t);
					b = Mathf.Min (run.splits [i], b);
				}

				for (var i = 0; i < run.splits.Count; ++i) {
					GameObject split = GameObject.Instantiate(splitTemplate);
					split.SetActive(true);
					split.transform.SetParent(splitsContainer.transform, false);

					PostRunSplitView view = split.GetComponent<PostRunSplitView>();

					Color color;

					// If one index is both shortest and longest, as with a single split, it takes
					// the shortest color.
					if (i == shortestIndex) {
						color = shortestSplitColor;
					} else if (i == longestIndex) {
						color = longestSplitColor;
					} else {
						color = regularSplitColor;
					}

					// Bar length is relative to the longest split. For splits 300, 360 and 330
					// seconds, the bars are 0.83, 1 and 0.92.
					view.Setup(i + 1, run.splits[i] / t, RunSummaryModel.TimeToPace(run.splits[i]), ANIMATION_DURATION, color);
				}
			}

			this.rect = this.transform.GetComponent<RectTransform>();

			// The panel is placed at rest position 0, which is where the exit animation in Destroy
			// slides from.
			this.rect.anchoredPosition = new Vector3(0, -uiManager.viewportPixelHeight);
			positionAnimator.SetValue(0);
			this.rect.anchoredPosition = new Vector3(0, 0);

			// Writes the starting values at once so the texts are filled before the first Update.
			SetDistance();
			SetTime();
			SetPace();
			SetCalorie();
		}

		void Update() {
			if (distanceAnimator.isAnimating)
				SetDistance();
			if (timeAnimator.isAnimating)
				SetTime();
			if (paceAnimator.isAnimating)
				SetPace();
			if (calorieAnimator.isAnimating)
				SetCalorie();
			if (positionAnimator.isAnimating)
				this.rect.anchoredPosition = new Vector3(0, positionAnimator.value);
			else if (dead)
				GameObject.Destroy(this.gameObject);
		}

		void SetDistance() {
			this.distanceText.text = distanceAnimator.value.ToString ("n2") + (currentPlayer.useImperial ? "MI" : "KM");
		}

		void SetTime() {
			this.timeText.text = TimeSpan.FromSeconds((int)timeAnimator.value).ToString();
		}

		void SetPace() {
			this.paceText.text = RunSummaryModel.TimeToPace((int)paceAnimator.value);
		}

		void SetCalorie() {
			this.calorieText.text = ((int)calorieAnimator.value).ToString();
		}

		public void Destroy(bool animate) {
			if (dead) return;

			if (animate) {
				this.dead = true;
				// Any queued movement is dropped so the exit slide starts right away.
				this.positionAnimator.ClearQueue();
				this.positionAnimator.QueueAnimation(-uiManager.viewportPixelHeight, .4f, 0, null);
			} else {
				this.dead = true;
				GameObject.Destroy(this.gameObject);
			}
		}
	}
}
