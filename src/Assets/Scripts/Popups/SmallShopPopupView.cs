/*
 * Builds the small shop's layout: a message, a card per offered IAP cloned from a template, and
 * close and go-to-shop buttons. Card clicks, the close button and the shop button are reported
 * through events that the controller subscribes to.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SmallShopPopupView : PopupView {
    public TMP_Text mainText;
    public event Action<String> onBuyIAP;
    public event Action onCloseClick;
    public event Action onGotoShopClick;
    public Button closeButton;
    public Button shopButton;
    public Transform iapContainer;
    public GameObject iapTemplate;

    public override PopupController CreateController() {
        return new SmallShopPopupController();
    }

    public override void Initialize() {
        closeButton.onClick.AddListener(() => {
            if (onCloseClick != null) {
                onCloseClick();
            }
        });

        shopButton.onClick.AddListener(() => {
            if (onGotoShopClick != null) {
                onGotoShopClick();
            }
        });
    }

    /// <summary>
    /// The banner text depends on position: index 0 reads "needed", index 2 reads "best value", and
    /// index 1 has none. With the controller's ordering, the first card is the cheapest pack that
    /// covers the requirement.
    /// </summary>
    public void Setup(IEnumerable<IAPModel> iaps, String message) {
        mainText.text = message;

        var i = 0;
        foreach (IAPModel iap in iaps) {
            var _id = iap.id;
            var iapGO = Instantiate(iapTemplate);
            iapGO.transform.SetParent(iapContainer.transform, false);

            var iapView = iapGO.GetComponent<SmallIAPView>();
            iapView.Setup(iap, i == 0 ? "needed" : (i == 2 ? "best value" : null), () => {
                // Each callback reports the id captured for its own card.
                onBuyIAP(_id);
            });
            i += 1;
        }

        // The template is hidden only after cloning, so it stays out of the list while the clones
        // remain.
        iapTemplate.SetActive(false);
    }
}
