/*
 * Builds a brand-new local save out of server-side resources: a fresh user id, a PlayerModel
 * filled with the account data, the empire hexes, a district array packed into an EconomyBackup
 * and wrapped in an Economy, the converted run history and the castles. AllPlayerModel itself is a
 * serializable container that groups these parts. Create reads the game clock for the creation
 * date. It finds the settlement hex among the converted empire hexes before it sets the player's
 * settlement. External runs and world events always start empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRISAREN.API;
using PRISAREN.Tutorial;
using UnityEngine;

[Serializable]
public class AllPlayerModel
{
    public PlayerModel            player;
    public List<PlayerHexModel>   empire;
    public List<CastleModel>      castles;
    public Economy                economy;
    public List<WorldEvent>       events;
    public List<RunSummaryModel> runs;
    public List<ExternalRunModel> externalRuns;
    
    public AllPlayerModel() {}

    /// <summary>
    /// Any int.Parse below throws FormatException on a non-numeric type string, and that aborts the
    /// whole import.
    /// </summary>
    public static AllPlayerModel Create(PlayerResource playerResource, List<RunResource> runResources, List<CastleResource> castles)
    {
        // A new Guid is generated on every call, so the local userId is not taken from the server
        // resource; every hex below gets it as ownerId.
        var userId = Guid.NewGuid()
                         .ToString();
        var currentDate   = MainManager.clockManager.seconds;
        var playerResult  = PlayerModel.CreateNewPlayer(currentDate, userId);
        var empireResult  = playerResource.playerHexes.Select(resource => new PlayerHexModel()
                          {
                              ownerId  = userId,
                              x        = resource.x,
                              y        = resource.y,
                              district = int.Parse(resource.districtType),
                              building = int.Parse(resource.buildingType),
                              CP       = resource.capturePoints
                          })
                          .ToList();
        // The array is indexed by district rank, not by list order: districts with types "1" and
        // "0" land in slots 1 and 0 whatever order the server sends them in.
        var structures = new StructureBackup[playerResource.districts.Count];
        for (var i = 0; i < structures.Length; i++)
        {
            var structureBackup = new StructureBackup
            {
                rank           = int.Parse(playerResource.districts[i].type),
                structureCount = playerResource.districts[i].workers,
                lastLoopDate   = playerResource.districts[i].lastLoopDate,
                hasManager     = playerResource.districts[i].automated
            };

            // A rank outside 0..Count-1 is dropped with a warning; with 3 districts, a type of "5"
            // is skipped. If two districts share a rank, the later one overwrites the earlier.
            if (structureBackup.rank < 0 || structureBackup.rank >= structures.Length)
            {
                Debug.LogWarning("[AllPlayerModel] district rank out of range");
                continue;
            }
            
            structures[structureBackup.rank] = structureBackup;            
        }

        // Every slot left empty by a skipped or missing rank gets an empty placeholder with
        // lastLoopDate -1, so the economy never sees a null structure.
        for (var i = 0; i < structures.Length; i++)
        {
            if (structures[i] == null)
            {
                structures[i] = new StructureBackup
                {
                    rank           = i,
                    structureCount = 0,
                    hasManager     = false,
                    lastLoopDate   = -1,
                    unlockLevel    = 0
                };
            }
        }

        var upgradeResult = playerResource.upgrades.Select(upgradeResource => { return upgradeResource.type; })
                                          .ToList();
        // The server's science value feeds angels, and coins seeds both coin and savedCoin. An
        // empty or null lifetimeCoins falls back to "0" so the BigInteger parse does not fail.
        var economyBackup = new EconomyBackup
        {
            lastUpdateDate     = playerResource.lastUpdatedAt,
            internalDate       = 0,
            angels             = new BigInteger(playerResource.science),
            coin               = new BigInteger(playerResource.coins),            
            structures         = structures,
            upgradeIds         = upgradeResult,
            lifetimeCoin       = new BigInteger(string.IsNullOrEmpty(playerResource.lifetimeCoins) ? "0" : playerResource.lifetimeCoins),
            savedCoin          = new BigInteger(playerResource.coins),
            eraId              = playerResource.era,
            permanentMultiplier = playerResource.globalCoinMultiplier,
        };

        var economyResult = new Economy(economyBackup);
        // Find returns the first settlement hex, or null when the empire has none.
        var settlementHex = empireResult.Find(h => h.IsSettlement());
        
        playerResult.email         = playerResource.email;
        playerResult.password      = playerResource.password;
        playerResult.tester        = false;
        playerResult.name          = playerResource.username;
        playerResult.stravaToken   = playerResource.stravaAccessToken;
        playerResult.premium       = playerResource.gems;
        playerResult.premiumItems  = playerResource.premiums.Select(premium => { return premium.type; }).ToList();
        playerResult.accountCreatedInMinor = playerResource.minorGameVersion;
        playerResult.accountCreatedInMajor = playerResource.majorGameVersion;
        // It won't be read and it's needed to initialize the first time
        playerResult.lastCheckReleaseNotesInMajor = Consts.versionMajor;
        playerResult.lastCheckReleaseNotesInMinor = Consts.versionMinor;
        
        playerResult.heart          = playerResource.hearts;
        playerResult.lastHeartDate  = playerResource.lastHeartAt;
        playerResult.useImperial    = playerResource.useImperial;
        playerResult.flags = new PlayerFlagModel()
        {
            tutorialFlags = playerResource.tutorialFlags.Select(flag => { return int.Parse(flag.type); }).ToList()
        };
        // The settlement tile is derived from the empire, not copied from the resource; with no
        // settlement hex, hexTile is cleared and HasSettlement returns false.
        if (settlementHex == null)
        {
            playerResult.ClearSettlement();
        }
        else
        {
            playerResult.SetSettlement(settlementHex.x, settlementHex.y);
        }

        // This has to run after useImperial is assigned above, because each run summary is
        // converted with the player's unit preference.
        var runsResult = runResources.ConvertAll(r => r.ToRunSummaryModel(playerResult.useImperial));
              
        return new AllPlayerModel
        {
            player         = playerResult,
            empire         = empireResult,
            runs           = runsResult,
            externalRuns   = new List<ExternalRunModel>(),
            castles        = castles.Select(c => c.ToCastleModel()).ToList(),
            economy        = economyResult,
            events         = new List<WorldEvent>(),
        };
    }
}
