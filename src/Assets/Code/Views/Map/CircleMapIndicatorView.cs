using UnityEngine;
using TMPro;

/// <summary>A round map indicator with a line of text (chests, buildings in progress).</summary>
public class CircleMapIndicatorView : MapIndicatorView
{
    public TMP_Text text;

    /// <summary>
    /// Adds nothing to the base update; the override only forwards to it.
    /// </summary>
    protected override void Update()
    {
        base.Update();
    }
}
