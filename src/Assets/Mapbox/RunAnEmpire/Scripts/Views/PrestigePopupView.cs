/*
 * Builds the static popup shown after prestige. The title names the current era, and one unlock
 * row is cloned for each entry returned for that era's rank and scienceWon.
 */
using UnityEngine;

using System.Collections.Generic;
using TMPro;

public class PrestigePopupView :StaticPopupView {
    /// <summary>
    /// Initialize reads this, so it must hold the intended value before the popup initializes.
    /// </summary>
    public static BigInteger scienceWon;

    public Transform container;
    public TMP_Text titleText;
    public GameObject eraUnlockTemplate;

    public override PopupController CreateController() {
        return new StaticPopupController();
    }

    public override void Initialize() {
        EraInfo era = stateManager.worldState.economy.GetEra();
        titleText.text = "WELCOME TO THE\n" + era.name.ToUpper()+"!";

        List<EraUnlockViewModel> eras = stateManager.worldState.GetEraUnlocks(null, era.rank, scienceWon);

        foreach (EraUnlockViewModel eraUnlock in eras) {
            GameObject newGO = Instantiate(eraUnlockTemplate);

            newGO.transform.SetParent(container, false);
            EraUnlockView eraup = newGO.GetComponent<EraUnlockView>();
            eraup.Setup(eraUnlock);
        }

        int eraCount = eras.Count;
        // When the count leaves a remainder of one in groups of three, one blank row is added at
        // sibling index eraCount. For example, 4 unlocks give 5 rows, while 5 unlocks get no extra
        // row.
        if (eraCount%3 == 1) {
            GameObject newGO = Instantiate(eraUnlockTemplate);

            newGO.transform.SetParent(container, false);
            newGO.transform.SetSiblingIndex(eraCount);

            EraUnlockView eraup = newGO.GetComponent<EraUnlockView>();
            eraup.SetupAsEmpty();
        }

        eraUnlockTemplate.SetActive(false);
    }
}
