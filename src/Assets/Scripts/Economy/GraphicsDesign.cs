/*
 * Holds colour and hex-height settings for the map. Initialize checks that the colour arrays fit
 * the thresholds, repairs a non-positive height multiplier, and derives the top threshold, the
 * colour step count and the maximum hex height. Hex heights grow with CP up to a cap. The helpers
 * darken or lighten a top colour for the side faces.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "GraphicsDesign", menuName = "GraphicsDesign", order = 1)]
public class GraphicsDesign : ScriptableObject
{
    public float maxHexHeight;

    /// <summary>
    /// Both are set only by Initialize and stay 0 until it runs.
    /// </summary>
    public int colorStepCount { get; private set; }
    public int maxCPForColor { get; private set; }

    /// <summary>
    /// RGBA takes 0–255 channels and a 0–1 alpha.
    /// </summary>
    public Color unownedColor = RGBA(188, 182, 105, 1);
    public Color unownedCoastColor = RGBA(181, 157, 89, 1);
    public Color[] ownedColors = new[]
    {
        RGBA(130, 175, 86, 1),
        RGBA(97, 147, 49, 1)
    };
    public Color[] ownedCoastColors = new[]
    {
        RGBA(146, 163, 72, 1),
        RGBA(88, 127, 37, 1)
    };
    public Color[] enemyOwnedColors = new[]
    {
        RGBA(170, 127, 87, 1),
        RGBA(153, 93, 0, 1)
    };
    public Color[] enemyOwnedCoastColors = new[]
    {
        RGBA(147, 115, 77, 1),
        RGBA(117, 78, 52, 1)
    };
    public int[] thresholds = new[]
    {
        0,
        100
    };
    public int colorStep = 10;
    public float hexHeightMultiplier = 1;

    public Color water = RGBA(134, 193, 163, 1);
    public Color road = RGBA(199, 204, 135, 1);
    public Color mapWater = RGBA(134, 193, 163, 1);
    public Color mapRoad = RGBA(199, 204, 135, 1);

    public Color mapBackground = RGBA(188, 182, 105, 1);

    public void Initialize()
    {
        // Each colour array must hold either exactly 2 colours or one per threshold; a mismatch is
        // only logged.
        int colorCount = thresholds.Length;

        if (ownedColors.Length != colorCount && ownedColors.Length != 2)
        {
            Debug.LogError("[HexDesign] Owned Colors must have 2 or " + colorCount + " colors");
        }

        if (ownedCoastColors.Length != colorCount && ownedCoastColors.Length != 2)
        {
            Debug.LogError("[HexDesign] Owned Coast Colors must have 2 or " + colorCount + " colors");
        }

        if (enemyOwnedColors.Length != colorCount && enemyOwnedColors.Length != 2)
        {
            Debug.LogError("[HexDesign] Enemy Owned Colors must have 2 or " + colorCount + " colors");
        }

        if (enemyOwnedCoastColors.Length != colorCount && enemyOwnedCoastColors.Length != 2)
        {
            Debug.LogError("[HexDesign] Enemy Owned Coast Colors must have 2 or " + colorCount + " colors");
        }

        if (hexHeightMultiplier <= 0.0f)
        {
            Debug.LogError("[HexDesign] Hex Height Multiplier needs to be strictly positive");
            // This repair happens before maxHexHeight is computed below, so that value uses the
            // corrected multiplier.
            hexHeightMultiplier = 1.0f;
        }

        maxCPForColor = thresholds[thresholds.Length - 1];

        // This is 1 plus max divided by step, rounded up. With 100 and 10 it gives 11, and with
        // 105 and 10 it gives 12. colorStep must not be 0, since integer division by zero throws.
        colorStepCount = 1 + (maxCPForColor / colorStep) + (maxCPForColor % colorStep > 0 ? 1 : 0);

        maxHexHeight = MaxHexHeight();
    }

    public static Color RGBA(float r, float g, float b, float a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a);
    }

    public float HexHeightForCP(int CP)
    {
        // The cap is 15% of the top threshold, truncated; with 100 it is 15. CP 0 gives height 0.
        // CP 5 gives level 6, or 6/15 of scale times multiplier. Any CP of 15 or more gives level
        // 16, or 16/15. A top threshold of 6 or less makes the divisor 0.
        int colorLevel = CP == 0 ? 0 : 1 + Mathf.Min(CP, (int) (maxCPForColor * 0.15f));
        return Consts.Hexes.spriteScale * hexHeightMultiplier * colorLevel / (int) (maxCPForColor * 0.15f);
    }

    private float MaxHexHeight()
    {
        return HexHeightForCP(maxCPForColor);
    }

    /// <summary>
    /// Scales each channel by 0.8 and forces alpha to 1.
    /// </summary>
    public Color GetBottomLeftFromTop(Color color)
    {
        return new Color(color.r * 0.8f, color.g * 0.8f, color.b * 0.8f, 1.0f);
    }

    /// <summary>
    /// Scaling by 1.2 can push channels above 1, because nothing here clamps them. For example, 0.9
    /// becomes 1.08.
    /// </summary>
    public Color GetBottomRightFromTop(Color color)
    {
        return new Color(color.r * 1.2f, color.g * 1.2f, color.b * 1.2f, 1.0f);
    }
}
