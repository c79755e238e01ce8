/*
 * Shows one split row with its number, pace text and a colored bar. The bar fills from empty to
 * the given fraction over the given time. Setup must run before Update, because Update reads the
 * animator that Setup creates.
 */
using PRISAREN.Views.PostRun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PRISAREN.Views.PostRun {
    public class PostRunSplitView : MonoBehaviour {
        public TMP_Text numberText;
        public Image percentageImage;
        public TMP_Text paceText;

        private ValueAnimator progressAnimator;

        /// <summary>
        /// The percentage is used as the image's fill amount, so it is a fraction: 0.75 fills three
        /// quarters of the bar.
        /// </summary>
        public void Setup(int number, float percentage, string pace, float fillDuration, Color color) {
            numberText.text = number.ToString();
            paceText.text = pace;
            // The fill starts at zero so the bar grows from empty.
            percentageImage.fillAmount = 0;
            percentageImage.color = color;

            progressAnimator = ValueAnimator.Create(gameObject, 0f);
            progressAnimator.QueueAnimation(percentage, fillDuration, 0f);
        }

        void Update() {
            if (progressAnimator.isAnimating) {
                percentageImage.fillAmount = progressAnimator.value;
            }
        }
    }
}
