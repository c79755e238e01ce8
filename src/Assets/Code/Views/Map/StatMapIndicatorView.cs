/*
 * Map indicator whose setter-only properties write a stored quantity, a success percentage, a
 * resource icon and one color for its three backgrounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatMapIndicatorView : MapIndicatorView
{
    public Image background1;
    public Image background2;
    public Image background3;
    public Image resourceImage;
    public Text quantityText;
    public Text percentageText;

    public float successRatio
    {
        set
        {
            // Rounded down to a whole percent, e.g. 0.456 shows "45%".
            percentageText.text = Mathf.FloorToInt(value * 100).ToString() + "%";
        }
    }

    public int storedQuantity
    {
        set
        {
            quantityText.text = value.ToString();
        }
    }

    public Sprite resourceIcon
    {
        set
        {
            resourceImage.sprite = value;
        }
    }

    public Color backgroundColor
    {
        set
        {
            background1.color = value;
            background2.color = value;
            background3.color = value;
            // Setting any background color also forces the quantity text to white.
            quantityText.color = Color.white;
        }
    }
}
