/*
 * Shows one hex statistic. Its number counts up from 0 to the quantity over one second. For a
 * personal best, a badge then fades in and slides 10 units down over half a second, starting once
 * the count has finished. Setup creates the animators, so it must run before Update reads them.
 */
using TMPro;
using UnityEngine;

namespace PRISAREN.Views.PostRun {
    public class PostRunEmpireHexStatView : MonoBehaviour {
        public TMP_Text nameText;
        public TMP_Text quantityText;

        public GameObject personalBestGO;
        private RectTransform personalBestRect;
        public UnityEngine.UI.Image personalBestImage;
        public TMP_Text personalBestText;

        private ValueAnimator countAnimator;
        private ValueAnimator appearAnimator;

        private float basePB;

        public void Setup(string name, int quantity, bool isPersonalBest) {
            var countDuration = 1f;
            var pbDuration = .5f;

            countAnimator = ValueAnimator.Create(gameObject, 0f);

            nameText.text = name;
            countAnimator.QueueAnimation(quantity, countDuration, 0);

            personalBestRect = personalBestGO.GetComponent<RectTransform>();
            if (isPersonalBest) {
                appearAnimator = ValueAnimator.Create(gameObject, 0f);
                // The delay is the count's duration, so the badge appears only after the count
                // ends.
                appearAnimator.QueueAnimation(1f, pbDuration, countDuration);

                personalBestGO.SetActive(true);
                // The badge starts fully transparent, and its original y position is stored as the
                // base for the slide.
                personalBestText.color = personalBestText.color.GetColorWithAlpha(0);
                personalBestImage.color = personalBestImage.color.GetColorWithAlpha(0);
                basePB = personalBestRect.anchoredPosition.y;
            }
            else {
                personalBestGO.SetActive(false);
            }
        }

        void Update() {
            if (countAnimator.isAnimating) {
                // The value is truncated, so 42.7 shows as "42".
                quantityText.text = ((int)countAnimator.value).ToString();
            }

            // appearAnimator is only created for a personal best, which is why it can be null
            // here.
            if (appearAnimator != null && appearAnimator.isAnimating) {
                personalBestText.color = personalBestText.color.GetColorWithAlpha(appearAnimator.value);
                personalBestImage.color = personalBestImage.color.GetColorWithAlpha(appearAnimator.value);
                // At full progress, the badge sits 10 units below its base position.
                personalBestRect.anchoredPosition = new Vector2(personalBestRect.anchoredPosition.x, basePB - 10 * appearAnimator.value);
            }
        }
    }
}
