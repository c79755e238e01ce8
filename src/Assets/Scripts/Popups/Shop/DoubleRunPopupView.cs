/*
 * Popup that offers to double a run's earnings. The view wires its close and main buttons to the
 * onClose and onMainClick callbacks. Setup fills in the earned and doubled amounts and words the
 * main button by whether gems must be bought first.
 */
using System;
using I2.Loc;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using SharedEnums;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DoubleRunPopupView : PopupView
{
    public Action onClose;
    public Action onMainClick;
    public TMP_Text gemText;
    public RectTransform popupRect;
    public TMP_Text titleText;
    public Button closeButton;
    public TMP_Text runEarningText;
    public GameObject popupBottomGO;
    public TMP_Text runDoubleEarningText;
    public TMP_Text mainButtonText;
    public Button mainButton;

    public override PopupController CreateController()
    {
        return new DoubleRunPopupController();
    }

    public override void Initialize()
    {
        closeButton.onClick.AddListener(() => { onClose?.Invoke(); });
        mainButton.onClick.AddListener(() => { onMainClick?.Invoke(); });
    }

    public void Setup(BigInteger revenue, bool gemRequired)
    {
        runEarningText.text = revenue.ToPrettyCoinString();
        // The doubled figure comes from the same revenue value, so revenue 500 is shown next to 2
        // * 500 = 1000, and both go through the same coin formatting.
        runDoubleEarningText.text = (2 * revenue).ToPrettyCoinString();
        if (gemRequired)
        {
            mainButtonText.text = "BUY " + GameDesign.design.premiumForDoubling + " GEMS TO DOUBLE";
        }
        else
        {
            mainButtonText.text = "DOUBLE EARNING (" + GameDesign.design.premiumForDoubling + " GEMS)";
        }
    }
}
