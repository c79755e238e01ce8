/*
 * Card for a gem-priced product. Setup fills in the title, description, gem cost and an optional
 * banner, and shows the one detail panel that matches the reward type. ResetPrice later refreshes
 * the cost from the stored model.
 */
using System;
using I2.Loc;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using SharedEnums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PremiumProductView : RAEMonoBehaviour
{
    public TMP_Text titleText;
    public TMP_Text descriptionText;
    public TMP_Text costText;
    
    public GameObject bannerGO;
    public TMP_Text bannerText;
    
    public GameObject timewarpGO;
    public GameObject multiplierGO;
    public GameObject breakthroughGO;

    public TMP_Text timewarpText;
    public TMP_Text multiplierText;
    
    public Button button;
    private PremiumProductModel model;

    public void Setup(PremiumProductModel model, string title, string description, Action onClick)
    {
        // Kept so ResetPrice can re-read actualGemCost; ResetPrice before Setup has no model to
        // read.
        this.model = model;
        
        titleText.text = title;
        descriptionText.text = description;
        costText.text = model.actualGemCost.ToString();
        button.onClick.AddListener(() => { onClick(); });
        
        bannerGO.SetActive(!String.IsNullOrEmpty(model.bannerText));
        bannerText.text = model.bannerText;

        // All panels are turned off first so that at most one ends up visible. An unhandled reward
        // type leaves all three hidden after the warning.
        timewarpGO.SetActive(false);
        multiplierGO.SetActive(false);
        breakthroughGO.SetActive(false);

        if (model.reward is TimewarpReward)
        {
            timewarpGO.SetActive(true);
            // Timewarp shows the bare multiplier, while the permanent multiplier gets an x prefix,
            // e.g. 2 versus x2.
            timewarpText.text = (model.reward as TimewarpReward).multiplier.ToString();
        }
        else if (model.reward is PermanentMultiplierReward)
        {
            multiplierGO.SetActive(true);
            multiplierText.text = "x" + (model.reward as PermanentMultiplierReward).multiplier;
        }
        else if (model.reward is ClaimAngelReward)
        {
            breakthroughGO.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Reward not handled");
        }
    }

    public void ResetPrice()
    {
        costText.text = model.actualGemCost.ToString();
    }
}
