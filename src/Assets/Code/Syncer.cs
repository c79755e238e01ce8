/*
 * Keeps the server's copy of the logged-in player current. Each call to Update may ask for an
 * immediate send. That request is held in pending until a send can actually start; without one, a
 * send starts once SYNC_INTERVAL seconds have passed since the last. A send saves one
 * PlayerResource, built by CreatePlayerResource from the player and an economy backup, and posts
 * every run marked requireSend. The syncing flag blocks a new send until the player save's success
 * or error callback clears it.
 */
using PRISAREN.API;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Sends the current player (economy, empire, flags, premiums) and its new runs to the server:
// at once when asked, otherwise every SYNC_INTERVAL seconds while logged in.
public class Syncer {
    const float SYNC_INTERVAL = 60f;

    StateManager stateManager;
    float lastSyncTime;
    bool pending;
    bool syncing;

    public Syncer(StateManager stateManager) {
        this.stateManager = stateManager;
        // The timer starts at construction, so the first timed send comes one interval later.
        lastSyncTime = Time.time;
    }

    public void Update(bool sendToServerASAP) {
        // The request is ORed in before the early returns, so a request made while logged out,
        // under master login or during a save is kept for a later call.
        pending |= sendToServerASAP;

        if (syncing || !stateManager.IsLoggedIn() || MainManager.instance.useMasterLogin) {
            return;
        }
        if (!pending && Time.time - lastSyncTime < SYNC_INTERVAL) {
            return;
        }

        var worldState = stateManager.worldState;
        var player = worldState.currentPlayer;
        if (player == null || worldState.economy == null) {
            return;
        }

        // pending is cleared only here, once a send really starts.
        pending = false;
        syncing = true;
        lastSyncTime = Time.time;

        CreatePlayerResource(player, worldState.economy.CreateBackup()).Save(MainManager.instance, () => {
            syncing = false;
        }, err => {
            Debug.LogWarning("[Syncer] Failed to save the player. err=" + err.message);
            syncing = false;
        });

        if (player.runs != null) {
            foreach (var run in player.runs.Where(r => r.requireSend)) {
                var sentRun = run;
                // The flag is cleared before the request goes out, so later sends skip this run.
                // The error callback sets it back, so the run goes out again with the next send.
                sentRun.requireSend = false;
                new RunResource(sentRun).Save(MainManager.instance, null, err => {
                    Debug.LogWarning("[Syncer] Failed to send a run. err=" + err.message);
                    sentRun.requireSend = true;
                });
            }
        }
    }

    /// <summary>
    /// Big-number economy values go as strings via ToNumberString, and each district's structure
    /// count is narrowed with BigInteger.ToInt32. economy.structures must not be null. Other lists
    /// are only set when their source is non-null.
    /// </summary>
    public static PlayerResource CreatePlayerResource(PlayerModel player, EconomyBackup economy) {
        var resource = new PlayerResource(
            email: player.email,
            username: player.name,
            gems: player.premium,
            science: economy.angels.ToNumberString(),
            coins: economy.coin.ToNumberString(),
            lifetimeCoins: economy.lifetimeCoin.ToNumberString(),
            era: economy.eraId,
            globalCoinMultiplier: economy.permanentMultiplier,
            minorGameVersion: player.accountCreatedInMinor,
            majorGameVersion: player.accountCreatedInMajor,
            hearts: player.heart,
            lastHeartAt: player.lastHeartDate,
            lastUpdatedAt: economy.lastUpdateDate,
            useImperial: player.useImperial
        );
        resource.stravaAccessToken = player.stravaToken;

        foreach (var structure in economy.structures) {
            resource.districts.Add(new DistrictResource(structure.rank.ToString(), BigInteger.ToInt32(structure.structureCount), structure.lastLoopDate, structure.hasManager));
        }
        if (economy.upgradeIds != null) {
            resource.upgrades = economy.upgradeIds.Select(id => new UpgradeResource(id)).ToList();
        }
        if (player.empireHexes != null) {
            resource.playerHexes = player.empireHexes.Select(hex => new PlayerHexResource(hex.x, hex.y, hex.building.ToString(), hex.district.ToString(), hex.CP)).ToList();
        }
        if (player.flags != null && player.flags.tutorialFlags != null) {
            resource.tutorialFlags = player.flags.tutorialFlags.Select(flag => new TutorialFlagResource(flag.ToString())).ToList();
        }
        if (player.premiumItems != null) {
            resource.premiums = player.premiumItems.Select(type => new PremiumResource(type)).ToList();
        }

        return resource;
    }
}
