/*
 * Map indicator whose setter-only properties write its main text, status, resource icon and one
 * color for both backgrounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceStolenMapIndicatorView : MapIndicatorView
{
    public Image background1;
    public Image background2;
    public Image resourceImage;
    public Text mainText;
    public Text statusText;

    /// <summary>
    /// Values aren't stored, so none of these properties can be read back.
    /// </summary>
    public string text
    {
        set
        {
            mainText.text = value;
        }
    }

    public Sprite resourceIcon
    {
        set
        {
            resourceImage.sprite = value;
        }
    }

    public string status
    {
        set
        {
            statusText.text = value;
        }
    }

    public Color backgroundColor
    {
        set
        {
            background1.color = value;
            background2.color = value;
        }
    }
}
