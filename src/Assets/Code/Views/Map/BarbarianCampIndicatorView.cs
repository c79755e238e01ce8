/*
 * Shows a camp's HP, a countdown to its end date with a progress slider, and a damage label for
 * the current player. Setup fills the static parts once. It must run before the first Update,
 * because Update reads the stored camp every frame to refresh the timer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BarbarianCampIndicatorView : MapIndicatorView
{
    public TMP_Text durationLeftText;
    public TMP_Text hpText;
    public Slider durationLeftSlider;
    public GameObject playerDamageGO;
    public TMP_Text playerDamageText;
    BarbarianCampModel _barbarianCamp;

    public void Setup(BarbarianCampModel barbarianCamp, bool isRunnedOver)
    {
        _barbarianCamp = barbarianCamp;
        hpText.text = _barbarianCamp.HP.ToString();

        playerDamageGO.SetActive(false);
        if (barbarianCamp.playerAttacks != null)
        {
            int damage;
            // TryGetValue leaves damage at 0 when the player has no entry, so no damage from
            // attacks is shown in that case.
            barbarianCamp.playerAttacks.TryGetValue(currentPlayer.name, out damage);

            if (damage != 0)
            {
                playerDamageGO.SetActive(true);
                playerDamageText.text = "-" + damage;
                return;
            }
        }

        // This is reached only when no attack damage was shown. A run-over camp then shows era
        // rank plus one, e.g. rank 2 gives "-3".
        if (isRunnedOver)
        {
            playerDamageGO.SetActive(true);
            playerDamageText.text = "-" + (stateManager.worldState.economy.GetEraRank() + 1);
        }
    }

    protected override void Update()
    {
        base.Update();

        // After endDate the remainder is negative, so the text reads "OVER" and the slider is
        // hidden.
        long barbarianDurationLeft = _barbarianCamp.endDate - clockManager.seconds;
        if (barbarianDurationLeft < 0)
        {
            durationLeftText.text = "OVER";
            durationLeftSlider.gameObject.SetActive(false);
        }
        else
        {
            durationLeftText.text = TimeSpan.FromSeconds(barbarianDurationLeft).ToString();
            // The slider shows the elapsed fraction, e.g. start 100, end 200, now 150 gives 0.5.
            durationLeftSlider.value = (float)(clockManager.seconds - _barbarianCamp.startDate)
                /
                (float)(_barbarianCamp.endDate - _barbarianCamp.startDate);
        }
    }
}
