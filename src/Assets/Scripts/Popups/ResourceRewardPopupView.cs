/*
 * Builds the floating reward badges for coins, multipliers, science and gems. Each static factory
 * picks an icon, a background color, a bottom color and a label, then calls Create. Create clones
 * the prefab and runs Setup. Setup first hands the view to the flying container from the base
 * class, then applies the colors and text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceRewardPopupView : RewardPopupView {

    // Components.
	public TMP_Text quantityText;
    public Image backImage;
    public Image iconImage;
    public Graphic bottomImage;

    public static void CreateCoinReward(RectTransform target, BigInteger quantity) {
        Create(
            target, 
            CoinImage.currentLargeCoin, 
            ColorFactory.HexColor("#F8DA9BFF"), 
            ColorFactory.HexColor("#D19C32FF"), 
            "+" + quantity.ToPrettyCoinString());
    }

    /// <summary>
    /// Reuses the coin sprite and coin colors, and only the label differs. For example, a
    /// multiplier of 3 shows "x3".
    /// </summary>
    public static void CreateMultiplierReward(RectTransform target, int multiplier) {
        Create(
            target,
            CoinImage.currentLargeCoin,
            ColorFactory.HexColor("#F8DA9BFF"),
            ColorFactory.HexColor("#D19C32FF"), 
            "x" + multiplier);
    }
    
    public static void CreateScienceReward(RectTransform target, BigInteger science) {
        Create(
            target, 
            PrefabStore.store.largeScienceIcon,
            ColorFactory.HexColor("#F5FAD5FF"), 
            ColorFactory.HexColor("#326743FF"), 
            "+" + science.ToPrettyString());
    }

    /// <summary>
    /// The label is the plain integer, so 50 gems show "+50".
    /// </summary>
    public static void CreateGemReward(RectTransform target, int gems) {
        Create(
            target,
            PrefabStore.store.largeGemIcon, 
            ColorFactory.HexColor("#CDEDFF"), 
            ColorFactory.HexColor("#58BDF1"), 
            "+" + gems.ToString());
    }

    public static void Create(RectTransform target, Sprite icon, Color backColor, Color bottomColor, string text) {
        var go = Instantiate(PrefabStore.store.resourceRewardPopup);
        var view = go.GetComponent<ResourceRewardPopupView>();
        view.Setup(target, icon, backColor, bottomColor, text);
    }

    public void Setup(RectTransform target, Sprite icon, Color backColor, Color bottomColor, string text) {
        // The base Setup runs first and moves this view into the animating container before the
        // visuals are filled.
        Setup(target);

        backImage.color = backColor;
        iconImage.sprite = icon;
        bottomImage.color = bottomColor;
		quantityText.text = text;
    }
}
