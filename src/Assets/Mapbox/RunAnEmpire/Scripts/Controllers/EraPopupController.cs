/*
 * Drives the era popup by handing the view itself as an EraPopupDelegate, so the view pulls the
 * era name, next era, progress and prestige availability as observables that all come from the
 * world state's economy. Close, prestige and prestige-help clicks come back from the view as
 * events. Prestige shows a confirmation, and on acceptance it ends this popup and switches the UI
 * to PrestigeRootController. Help buttons open generic or science popups on top.
 */
using System;
using UniRx;

using System.Collections.Generic;

public class EraPopupController : PopupController, EraPopupDelegate {
    public override void Initialize(PopupView popupView) {
        base.Initialize(popupView);

        EraPopupView view = popupView as EraPopupView;
        // HandleScienceHelp is passed as the callback for the era unlock rows, so their help
        // buttons open the science popup.
        List<EraUnlockViewModel> eras = stateManager.worldState.GetEraUnlocks(HandleScienceHelp);

        view.Setup(this, eras);

        view.onClickClose += End;
        view.onClickPrestige += HandlePrestige;
        view.onClickPrestigeHelp += HandlePrestigeHelp;
    }

    private void HandlePrestige() {
        // A click does nothing while prestige is unavailable; the view also disables the button
        // through CanPrestigeObservable.
        if (stateManager.worldState.economy.CanPrestige()) {
            // Rank 0 gets a confirmation with a single callback. Later ranks get a first callback
            // that does nothing, and only the second one ends this popup and switches mode.
            if (stateManager.worldState.economy.GetEraRank() == 0) {
                uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Science, "confirm?", "Your buildings will be dismantled to supply you with science and your coins will be reset - this cannot be undone.", "You can't hold back progress!", delegate {
                    End();

                    uiManager.SwitchMode<PrestigeRootController>();
                }, false);
            } else {
                uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Science, "confirm?", "Your buildings will be dismantled to supply you with science and your coins will be reset - this cannot be undone.", "Maybe just one more run first..", "You can't hold back progress!", delegate {
                }, delegate {
                    End();

                    uiManager.SwitchMode<PrestigeRootController>();
                }, null, true);
            }
        }
    }

    private void HandlePrestigeHelp() {
        uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Science, "progress", "Progress is based on coins earned, not stored, so don't be miserly! Reinvest your coins to make your runs even more profitable!\n\nHint: Progress over 100% will give you proportionally more science when you advance.", "ok, got it", null, true);
    }

    private void HandleScienceHelp() {
        uiManager.popup.ShowPopup(store.sciencePopup, null, true);
    }

    IObservable<bool> EraPopupDelegate.CanPrestigeObservable() {
        return stateManager.worldState.economy.CanPrestigeObservable();
    }

    IObservable<EraInfo> EraPopupDelegate.GetEraObservable() {
        return stateManager.worldState.economy.era;
    }

    IObservable<EraInfo> EraPopupDelegate.GetNextEraObservable() {
        Economy e = stateManager.worldState.economy;
        // Maps each emitted era to the one after it. When GetNextEra returns null, the current era
        // is emitted again, so the view never receives null.
        return e.era.Select(delegate (EraInfo arg) {
            return e.economyInfo.GetNextEra(arg.id) ?? arg;
        });
    }

    IObservable<float> EraPopupDelegate.GetEraProgressObservable() {
        return stateManager.worldState.economy.EraProgressObservable();
    }

    IObservable<string> EraPopupDelegate.GetProgressTextObservable() {
        Economy eco = stateManager.worldState.economy;

        return eco.EraProgressObservable().Select(delegate (float progress) {
            return _ProgressText(eco, progress);
        });
    }

    private string _ProgressText(Economy eco, float progress) {
        int rank = eco.GetEraRank();

        // Below rank 4 the text shows lifetime coins against the prestige requirement; from rank 4
        // on it shows only the percentage.
        if (rank < 4) {
            BigInteger lifetimeCoin = eco.GetLifetimeCoin();
            BigInteger era5coins = eco.GetCoinRequirementToPrestige();

            // When lifetime coins already exceed the requirement but prestige is still refused,
            // the shown count is capped at 99% of the requirement. For example, a requirement of
            // 1000 and a lifetime of 1500 show 990/1000, using integer division.
            if (lifetimeCoin > era5coins && !eco.CanPrestige()) {
                lifetimeCoin = era5coins * 99 / 100;
            }

            // The percentage comes from progress, not from the coin ratio, and the int cast
            // truncates it: 0.456 gives 45%.
            return string.Format("{0}/{1} ({2}%)", lifetimeCoin.ToPrettyCoinString(), era5coins.ToPrettyCoinString(), (int)(100 * progress));
        }

        return string.Format("{0}%", (int)(100 * progress));
    }
}
