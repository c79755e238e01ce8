/*
 * Shows a countdown to endDate and fills an image with the elapsed fraction of startDate to
 * endDate. Both dates are in seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingMapIndicatorView : CircleMapIndicatorView
{
    public Image fillImage;
    public long startDate;
    public long endDate;

    protected override void Update()
    {
        base.Update();

        long duration = endDate - clockManager.seconds;
        if(duration >= 0)
        {
            text.text = TimeSpan.FromSeconds(duration).ToString();

            // Dates are multiplied by 1000 to match the millisecond clock. Once duration turns
            // negative, neither text nor fill changes again.
            fillImage.fillAmount = (clockManager.totalMilliseconds - startDate * 1000) / (float)((endDate - startDate) * 1000);
        }
    }
}
