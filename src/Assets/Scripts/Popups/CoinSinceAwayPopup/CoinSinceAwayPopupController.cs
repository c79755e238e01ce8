/*
 * Wires the away-coin popup: both close buttons record the close result and end the popup. The era
 * button records the era result and opens the era popup without ending this one.
 */
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

using static UnityEngine.Debug;

public class CoinSinceAwayPopupController : PopupController {

    CoinSinceAwayPopup view;

    public override void Initialize(PopupView popupView) {
        base.Initialize(popupView);
        view = popupView as CoinSinceAwayPopup;

        view.closeButton.onClick.AddListener(HandleClose);
        view.headerCloseButton.onClick.AddListener(HandleClose);
        view.eraButton.onClick.AddListener(HandleClickEra);
    }

    void HandleClose() {
        view.result = CoinSinceAwayPopup.CLOSE_RESULT;
        End();
    }
    void HandleClickEra() {
        view.result = CoinSinceAwayPopup.ERA_RESULT;
        uiManager.popup.ShowPopup(store.eraPopup, null, true);
    }
}
