/*
 * Builds the gem shop list by cloning a product template for each IAP whose reward is a
 * PremiumReward. Clones go alternately into two columns, and clicking one raises onOptionClick
 * with that product's id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GemShopView : RAEMonoBehaviour
{
    public GameObject gemProductTemplate;
    public RectTransform gemContainer;
    
    public GameObject columnGO1;
    public GameObject columnGO2;

    public event Action<string> onOptionClick;

    public void Setup(IEnumerable<IAPModel> iaps)
    {
        // i counts only placed products, so skipped IAPs don't break the alternation: the first
        // kept product goes to column 1, the second to column 2, and the third back to column 1.
        var i = 0;
        foreach (var iap in iaps)
        {
            if (!(iap.reward is PremiumReward))
            {
                continue;
            }

            var viewGO = Instantiate(gemProductTemplate);
            if (i % 2 == 0)
            {
                viewGO.transform.SetParent(columnGO1.transform, false);
            }
            else
            {
                viewGO.transform.SetParent(columnGO2.transform, false);
            }

            var _product = iap;
            var view = viewGO.GetComponent<PremiumOptionView>();
            view.Initialize();
            view.sprite = _product.sprite;
            view.title = _product.name;
            view.cost = _product.costString;
            if (_product.reward is PremiumReward) 
            {
                view.reward = ((PremiumReward) _product.reward).quantity;
            }
            else if (_product.reward is PremiumAndMultiplierReward)
            {
                var multiReward = _product.reward as PremiumAndMultiplierReward;
                view.rewardString = multiReward.gems + " + Earnings x" + multiReward.multiplier;
            }
            
            view.onClick += () => { onOptionClick(_product.id); };

            i++;
        }
		
        // The template is hidden only after cloning, so the clones made from it while it was
        // active stay active.
        gemProductTemplate.SetActive(false);
    }
}
