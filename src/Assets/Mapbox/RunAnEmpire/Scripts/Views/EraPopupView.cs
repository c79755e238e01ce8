/*
 * Holds the era popup's widgets and data types: EraUnlockViewModel describes one unlock row, and
 * EraPopupDelegate supplies the observables that Setup binds to the texts, slider and prestige
 * button. Initialize turns button clicks into events, and Setup follows with the delegate and the
 * unlock list, cloning one row per unlock. The prestige button is also published statically, next
 * to a static hook that tutorial code can set.
 */
#pragma warning disable 0649
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UniRx;

public class EraUnlockViewModel {
    public Sprite sprite;
    public string text;

    public Color backgroundColor = Color.white;
    public Action onClickHelpButton;
}

public interface EraPopupDelegate {
    IObservable<bool> CanPrestigeObservable();
    IObservable<EraInfo> GetEraObservable();
    IObservable<EraInfo> GetNextEraObservable();
    IObservable<float> GetEraProgressObservable();
    IObservable<string> GetProgressTextObservable();
}

public class EraPopupView : PopupView {
    public Button prestigeCloseButton;
    public Button prestigeHelpButton;
    public TMP_Text eraText;
    public TMP_Text nextEraText;
    public Slider prestigeProgress;
    public Button prestigeButton;
    public Transform unlockContainer;
    public GameObject unlockTemplate;
    public TMP_Text progressText;

    public event Action onClickPrestigeHelp;
    /// <summary>
    /// Set by Initialize to the prestige button of the most recently initialized instance.
    /// </summary>
    public static Button CACHE_prestigeButton;
    public static Action TUTORIAL_onClickPrestigeButton;

    public event Action onClickPrestige;
    public event Action onClickClose;

    public override PopupController CreateController() {
        return new EraPopupController();
    }

    public override void Initialize() {
        prestigeHelpButton.onClick.AddListener(delegate {
            if (onClickPrestigeHelp != null) {
                onClickPrestigeHelp();
            }
        });

        prestigeButton.onClick.AddListener(delegate {
            if (onClickPrestige != null) {
                onClickPrestige();
            }

            // The tutorial hook runs after the regular prestige handler, on every click.
            if (TUTORIAL_onClickPrestigeButton != null) {
                TUTORIAL_onClickPrestigeButton();
            }
        });

        prestigeCloseButton.onClick.AddListener(delegate {
            if (onClickClose != null) {
                onClickClose();
            }
        });

        CACHE_prestigeButton = prestigeButton;
    }

    public void Setup(EraPopupDelegate del, List<EraUnlockViewModel> eras) {
        // Every subscription is bound to this GameObject with AddTo, so destroying the popup
        // disposes them.
        del.CanPrestigeObservable().Subscribe(delegate (bool canPrestige) {
            prestigeButton.interactable = canPrestige;
        }).AddTo(gameObject);

        del.GetEraProgressObservable().Subscribe(delegate (float v) {
            prestigeProgress.value = v;     
        }).AddTo(gameObject);

        del.GetEraObservable().Subscribe(delegate (EraInfo e) {
            eraText.text = e.name;
        }).AddTo(gameObject);

        del.GetNextEraObservable().Subscribe(delegate (EraInfo e) {
            nextEraText.text = e.name;
        }).AddTo(gameObject);

        del.GetProgressTextObservable().Subscribe(delegate (string v) {
            progressText.text = v;
        }).AddTo(gameObject);

        foreach (EraUnlockViewModel eraUnlock in eras) {
            GameObject newGO = Instantiate(unlockTemplate);
            newGO.transform.SetParent(unlockContainer, false);
            EraUnlockView eraup = newGO.GetComponent<EraUnlockView>();
            eraup.Setup(eraUnlock);
        }

        // The template is hidden only after cloning: clones copy its active state, so hiding it
        // first would leave every row inactive.
        unlockTemplate.SetActive(false);
    }
}
