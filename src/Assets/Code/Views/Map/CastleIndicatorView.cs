/*
 * Fills a castle marker with the owner's name, an owned or unowned banner and a multiplier badge.
 * A run-over castle is shown as the current player's.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CastleIndicatorView : MapIndicatorView
{
    public TMP_Text ownerText;
    public GameObject castleMultiplierGO;
    public TMP_Text castleMultiplierText;
    public Image banner;

    public void Setup(CastleModel castle, bool runnedOver)
    {
        if (currentPlayer == null)
            return;

        bool owner = castle.ownerName == currentPlayer.name || runnedOver;
        ownerText.text = runnedOver ? currentPlayer.name : castle.ownerName;
        // The "unnamed player" name is replaced by "you" only when the current player owns the
        // castle or ran over it.
        if(ownerText.text == "unnamed player")
        {
            if(runnedOver || owner)
            {
                ownerText.text = "you";
            }
        }
        // The badge appears for castles already owned, not for ones just run over.
        castleMultiplierGO.SetActive(owner && !runnedOver);
        castleMultiplierText.text = "+100%";
        banner.sprite = owner ? store.ownedBanner : store.unownedBanner;
    }
}
