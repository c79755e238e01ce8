/*
 * Builds the map's palette: four fixed theme colors plus, once Initialize is given a
 * GraphicsDesign, a table of stepped colors and one material per color for owned, enemy-owned and
 * unowned regions, their coast variants and their left and right shades. MultiInterpolation turns
 * a number into a color by blending design colors placed at thresholds, and Initialize samples it
 * at evenly spaced values to fill each array. All results live in public static fields, so
 * Initialize must run, with PrefabStore.store ready, before callers read the arrays or materials.
 */
using UnityEngine;
using PRISAREN.API;

public static class ColorFactory
{
    // ------------------ THEME COLORS ---------------------
    public static Color battleSuccessColor = RGBA(140, 185, 96, 1);
    public static Color battleFailureColor = new Color(1f, 0.3f, 0.3f, 1);
    public static Color battleSuccessIndicatorColor = HexColor("#40E273");
    public static Color battleFailureIndicatorColor = HexColor("#FB632E");

    // ------------------ DESIGN COLORS ---------------------

    public static Color[] ownedColors;
    public static Color[] enemyOwnedColors;
    public static Color[] ownedColorsCoast;
    public static Color[] enemyOwnedColorsCoast;
    public static Color[] ownedLeftColors;
    public static Color[] ownedRightColors;
    public static Color[] enemyOwnedLeftColors;
    public static Color[] enemyOwnedRightColors;
    public static Color[] ownedLeftColorsCoast;
    public static Color[] ownedRightColorsCoast;
    public static Color[] enemyOwnedLeftColorsCoast;
    public static Color[] enemyOwnedRightColorsCoast;

    // ------------------- DESIGN MATERIALS -----------------

    public static Material[] ownedCoastMaterials;
    public static Material[] ownedMaterials;
    public static Material[] enemyOwnedCoastMaterials;
    public static Material[] enemyOwnedMaterials;
    public static Material unownedMaterial;
    public static Material unownedCoastMaterial;
    public static Material unownedLeftMaterial;
    public static Material unownedRightMaterial;
    public static Material unownedCoastLeftMaterial;
    public static Material unownedCoastRightMaterial;
    public static Material[] ownedLeftMaterials;
    public static Material[] ownedRightMaterials;
    public static Material[] enemyOwnedLeftMaterials;
    public static Material[] enemyOwnedRightMaterials;
    public static Material[] ownedLeftCoastMaterials;
    public static Material[] ownedRightCoastMaterials;
    public static Material[] enemyOwnedLeftCoastMaterials;
    public static Material[] enemyOwnedRightCoastMaterials;
    public static Material roadsMaterial;
    public static Material waterMaterial;
    public static Material roadBackgroundMaterial;
    public static Material waterBackgroundMaterial;
    public static Material mapBackgroundMaterial;
    public static Material battleSuccessMaterial;
    public static Material battleFailureMaterial;

    // ------------------ Color Utilities ------------------

    // Turn standard RGBA into Unity's color space.
    public static Color RGBA(float r, float g, float b, float a)
    {
        // Only the color channels are scaled from 0–255 to 0–1; alpha passes through unchanged, so
        // callers give it in 0–1. For example, RGBA(140, 185, 96, 1) gives about (0.549, 0.725,
        // 0.376, 1).
        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a);
    }

    public static Color HexColor(string hexString)
    {
        Color color = new Color();
        // The success flag of TryParseHtmlString is not checked, so the method returns whatever
        // color the call writes to its out parameter.
        ColorUtility.TryParseHtmlString(hexString, out color);
        return color;
    }

    public static Color InterpolateRGBA(Color a, Color b, float ratio)
    {
        // A ratio of 1 gives a and a ratio of 0 gives b; every channel, alpha included, is
        // blended.
        return a * ratio + b * (1.0f - ratio);
    }

    /// <summary>
    /// Maps cp onto a color ramp where colors[k] sits at thresholds[k], with thresholds read as
    /// ascending. Values below the first threshold take the first color, and values at or past the
    /// last threshold take the last color.
    /// </summary>
    public static Color MultiInterpolation(Color[] colors, int[] thresholds, int cp)
    {
        // With two colors only the first and last thresholds matter. With thresholds {0, 100} and
        // cp 25, the ratio is 0.25, which gives 0.75 of colors[0] plus 0.25 of colors[1]. The
        // early returns also keep the division from running when first equals last.
        if (colors.Length == 2)
        {
            int last = thresholds[thresholds.Length - 1], first = thresholds[0];
            if (cp >= last) { return colors[1]; }
            if (cp < first) { return colors[0]; }
            return InterpolateRGBA(colors[1], colors[0], (float)(cp - first) / (float)(last - first));
        }

        int i = 0;
        // Advances i to the first threshold greater than cp, so an interior cp lies in
        // [thresholds[i-1], thresholds[i]).
        for (; i < thresholds.Length && cp >= thresholds[i]; ++i) ;
        if (i == thresholds.Length) { return colors[colors.Length - 1]; }
        if (i == 0) { return colors[0]; }
        // Example: thresholds {0, 50, 100}, colors {A, B, C} and cp 75 stop at i = 2, so ratio =
        // (75 - 50) / 50 = 0.5 and the result is half B and half C.
        float ratio = (float)(cp - thresholds[i - 1]) / (float)(thresholds[i] - thresholds[i - 1]);
        return colors[i - 1] * (1f - ratio) + colors[i] * ratio;
    }

    private static Material CreateMaterial(Color color)
    {
        // Each call instantiates a separate copy of the prefab material, so setting its color does
        // not touch the other materials.
        Material material = GameObject.Instantiate(PrefabStore.store.material);
        material.color = color;
        return material;
    }

    public static void Initialize(GraphicsDesign design)
    {
        // Every call creates new materials and replaces the previous static references.
        roadsMaterial = CreateMaterial(design.road);
        waterMaterial = CreateMaterial(design.water);

        roadBackgroundMaterial = CreateMaterial(design.mapRoad);
        waterBackgroundMaterial = CreateMaterial(design.mapWater);
        mapBackgroundMaterial = CreateMaterial(design.mapBackground);

        unownedMaterial = CreateMaterial(design.unownedColor);
        unownedCoastMaterial = CreateMaterial(design.unownedCoastColor);
        // Left and right shades come from the top color through the design's GetBottomLeftFromTop
        // and GetBottomRightFromTop.
        unownedLeftMaterial = CreateMaterial(design.GetBottomLeftFromTop(design.unownedColor));
        unownedRightMaterial = CreateMaterial(design.GetBottomRightFromTop(design.unownedColor));
        unownedCoastLeftMaterial = CreateMaterial(design.GetBottomLeftFromTop(design.unownedCoastColor));
        unownedCoastRightMaterial = CreateMaterial(design.GetBottomRightFromTop(design.unownedCoastColor));

        // These use the static theme colors rather than the design, so they look the same under
        // every design.
        battleSuccessMaterial = CreateMaterial(battleSuccessColor);
        battleFailureMaterial = CreateMaterial(battleFailureColor);

        // Every per-step array has colorStepCount entries, and entry i in each array belongs to
        // the value i * colorStep.
        ownedColors = new Color[design.colorStepCount];
        enemyOwnedColors = new Color[design.colorStepCount];
        ownedColorsCoast = new Color[design.colorStepCount];
        enemyOwnedColorsCoast = new Color[design.colorStepCount];
        ownedLeftColors = new Color[design.colorStepCount];
        ownedRightColors = new Color[design.colorStepCount];
        enemyOwnedLeftColors = new Color[design.colorStepCount];
        enemyOwnedRightColors = new Color[design.colorStepCount];
        ownedLeftColorsCoast = new Color[design.colorStepCount];
        ownedRightColorsCoast = new Color[design.colorStepCount];
        enemyOwnedLeftColorsCoast = new Color[design.colorStepCount];
        enemyOwnedRightColorsCoast = new Color[design.colorStepCount];

        ownedMaterials = new Material[design.colorStepCount];
        enemyOwnedMaterials = new Material[design.colorStepCount];
        ownedCoastMaterials = new Material[design.colorStepCount];
        enemyOwnedCoastMaterials = new Material[design.colorStepCount];
        ownedLeftMaterials = new Material[design.colorStepCount];
        ownedRightMaterials = new Material[design.colorStepCount];
        enemyOwnedLeftMaterials = new Material[design.colorStepCount];
        enemyOwnedRightMaterials = new Material[design.colorStepCount];
        ownedLeftCoastMaterials = new Material[design.colorStepCount];
        ownedRightCoastMaterials = new Material[design.colorStepCount];
        enemyOwnedLeftCoastMaterials = new Material[design.colorStepCount];
        enemyOwnedRightCoastMaterials = new Material[design.colorStepCount];

        for (int i = 0; i < design.colorStepCount; ++i)
        {
            // Step i samples the ramp at i * colorStep, so with colorStep 10, entry 3 is the color
            // for value 30. The four base colors are computed first because this iteration's
            // materials and side shades are built from them.
            ownedColors[i] = MultiInterpolation(design.ownedColors, design.thresholds, i * design.colorStep);
            enemyOwnedColors[i] = MultiInterpolation(design.enemyOwnedColors, design.thresholds, i * design.colorStep);
            ownedColorsCoast[i] = MultiInterpolation(design.ownedCoastColors, design.thresholds, i * design.colorStep);
            enemyOwnedColorsCoast[i] = MultiInterpolation(design.enemyOwnedCoastColors, design.thresholds, i * design.colorStep);
            ownedMaterials[i] = GameObject.Instantiate(PrefabStore.store.material);
            ownedMaterials[i].color = ownedColors[i];
            enemyOwnedMaterials[i] = GameObject.Instantiate(PrefabStore.store.material);
            enemyOwnedMaterials[i].color = enemyOwnedColors[i];
            ownedCoastMaterials[i] = GameObject.Instantiate(PrefabStore.store.material);
            ownedCoastMaterials[i].color = ownedColorsCoast[i];
            enemyOwnedCoastMaterials[i] = GameObject.Instantiate(PrefabStore.store.material);
            enemyOwnedCoastMaterials[i].color = enemyOwnedColorsCoast[i];
            ownedLeftMaterials[i] = CreateMaterial(design.GetBottomLeftFromTop(ownedColors[i]));
            ownedRightMaterials[i] = CreateMaterial(design.GetBottomRightFromTop(ownedColors[i]));
            enemyOwnedLeftMaterials[i] = CreateMaterial(design.GetBottomLeftFromTop(enemyOwnedColors[i]));
            enemyOwnedRightMaterials[i] = CreateMaterial(design.GetBottomRightFromTop(enemyOwnedColors[i]));
            ownedLeftCoastMaterials[i] = CreateMaterial(design.GetBottomLeftFromTop(ownedColorsCoast[i]));
            ownedRightCoastMaterials[i] = CreateMaterial(design.GetBottomRightFromTop(ownedColorsCoast[i]));
            enemyOwnedLeftCoastMaterials[i] = CreateMaterial(design.GetBottomLeftFromTop(enemyOwnedColorsCoast[i]));
            enemyOwnedRightCoastMaterials[i] = CreateMaterial(design.GetBottomRightFromTop(enemyOwnedColorsCoast[i]));
        }
    }
}
