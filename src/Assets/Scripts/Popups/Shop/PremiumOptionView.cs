/*
 * One shop entry whose write-only properties push values straight into its UI elements. Its button
 * raises onClick once Initialize has connected it.
 */
using System;
using I2.Loc;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PremiumOptionView : MonoBehaviour
{
    public Image mainImage;
    public TMP_Text titleText;
    public TMP_Text costText;
    public TMP_Text rewardText;
    public Button button;
    
    public event Action onClick;
    public Sprite sprite { set => mainImage.sprite = value; }
    public string title { set => titleText.text = value; }
    public string cost { set => costText.text = "BUY " + value; }
    /// <summary>
    /// Formats with group separators for the current culture, e.g. 12000 as 12,000. rewardString
    /// writes the same text, so whichever setter runs last wins.
    /// </summary>
    public int reward { set => rewardText.text = String.Format("{0:n0}", value); }
    public string rewardString { set => rewardText.text = value; }

    public void Initialize()
    {
        button.onClick.AddListener(() => { onClick?.Invoke(); });
    }
}
