/*
 * Builds an achievement card whose number counts linearly from `start` to `value`. Each value is
 * passed through the caller's formatter. Create clones the prefab and calls Setup, and the OK
 * button runs the caller's callback.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PRISAREN.Views.PostRun {

    public class PostRunAchievementView : MonoBehaviour {
        public TMP_Text titleText;
        public TMP_Text nameText;
        public TMP_Text quantityText;
        public TMP_Text descriptionText;
        public Button button;

        private ValueAnimator valueAnimator;

        public static PostRunAchievementView Create(Action onDone,
                                    String title,
                                    String name,
                                    String description,
                                    float start,
                                    float value,
                                    Func<float, String> valueToString) {

            var go = Instantiate(PrefabStore.store.postRunAchievement);
            var view = go.GetComponent<PostRunAchievementView>();
            view.Setup(onDone, title, name, description, start, value, valueToString);
            return view;
        }

        public void Setup(Action onDone,
                          String title,
                          String name,
                          String description,
                          float start,
                          float value,
                          Func<float, String> valueToString) {

            titleText.text = title;
            nameText.text = name;
            descriptionText.text = description;
            button.onClick.AddListener(() => {
                if (onDone != null) {
                    onDone();
                }
            });

            // The count takes 2 seconds. For example, counting from 0 to 100 shows about 50 after
            // one second.
            valueAnimator = ValueAnimator.Create(gameObject, start);
            valueAnimator.QueueAnimation(value, 2f, 0f, Easing.Linear);

            // The text is set to the start value right away, so it does not stay blank before the
            // first update.
            quantityText.text = valueToString(start);
            valueAnimator.reactiveValue.Subscribe(v => {
                quantityText.text = valueToString(v);
            });
        }

        /// <summary>
        /// The one-argument call resolves to Unity's static Object.Destroy, not to this method, so
        /// it removes the card's GameObject.
        /// </summary>
        public void Destroy() {
            Destroy(this.gameObject);
        }
    }
}
