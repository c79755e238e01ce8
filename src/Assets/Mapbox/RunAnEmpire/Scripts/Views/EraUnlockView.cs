/*
 * Fills one unlock row from an EraUnlockViewModel, or blanks it so it serves as an empty slot.
 */
#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;

public class EraUnlockView : MonoBehaviour {
    public Image background;
    public TMP_Text text;
    public Image image;
    public Button helpButton;

    public void Setup(EraUnlockViewModel model) {
        background.color = model.backgroundColor;
        text.text = model.text;
        image.sprite = model.sprite;

        // The help button is visible and wired only when the model has a callback; a null callback
        // hides it.
        helpButton.gameObject.SetActive(model.onClickHelpButton != null);

        if (model.onClickHelpButton != null) {
            helpButton.onClick.AddListener(delegate {
                model.onClickHelpButton();
            });
        }
    }

    /// <summary>
    /// Hides every child but leaves this object active, so it still takes up a place in its
    /// parent's layout.
    /// </summary>
    public void SetupAsEmpty() {
        background.gameObject.SetActive(false);
        text.gameObject.SetActive(false);
        image.gameObject.SetActive(false);
        helpButton.gameObject.SetActive(false);
    }
}
