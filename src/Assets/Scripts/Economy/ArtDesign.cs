/*
 * Holds the sprite assets for each era and flattens them into a lookup table indexed by era, slot
 * and variant. Initialize must run before any getter, because it builds the table and caches the
 * era and worker sprite counts. Entries an era leaves empty are filled from the previous era. One
 * overload of GetSprite reads a shared static era set through SetCacheEra. An editor button copies
 * era 0's building sprites onto every later era.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "ArtDesign", menuName = "ArtDesign", order = 1)]
public class ArtDesign : ScriptableObject
{
    /// <summary>
    /// Shared by all instances; the two-argument GetSprite reads it and writes its clamped value
    /// back.
    /// </summary>
    public static int CACHE_ERA;
    /// <summary>
    /// Indexed [era, slot, variant]: slot 0 holds the era's own buildings, and slot 1 + n holds
    /// producer n.
    /// </summary>
    public Sprite[,,] sprites;
    public Sprite[] workerSprites;
    public Sprite[] districtIcons;
    public Sprite placeholderDistrictIcon;

    public Sprite chest;
    public Sprite[] ruins;

    public Sprite[] coins;
    public Sprite[] largeCoins;
    public Sprite[] ownedGrass;
    public Sprite[] unownedGrass;
    public Sprite[] ownedForest;
    public Sprite[] unownedForest;
    public Sprite[] castles;
    public Sprite[] barbarianCamps;

    public EraArt[] eras;

    private int eraCount;
    private int workerSpriteCount;

    /// <summary>
    /// NaughtyAttributes shows this as an inspector button. The settlement sprite is not copied.
    /// Each producer is changed in place, and every later era is assumed to have no more producers
    /// than era 0.
    /// </summary>
    [Button("Set all era sprites to those of era 0")]
    public void SetAllEraSpriteToEra0()
    {
        EraArt era0 = eras[0];

        for (int i = 1; i < eras.Length; ++i)
        {
            EraArt era = eras[i];

            era.prestigeBuilding = era0.prestigeBuilding;
            era.runArchive = era0.runArchive;
            era.shopBuilding = era0.shopBuilding;

            for (int districtRank = 0; districtRank < era.producers.Length; ++districtRank)
            {
                ProductionDistrictArt era0Producer = era0.producers[districtRank];
                ProductionDistrictArt eraProducer = era.producers[districtRank];

                eraProducer.automator = era0Producer.automator;
                eraProducer.coinUpgrade = era0Producer.coinUpgrade;
                eraProducer.gemUpgrade = era0Producer.gemUpgrade;
                eraProducer.main = era0Producer.main;
                eraProducer.scienceUpgrade = era0Producer.scienceUpgrade;
            }
        }
    }

    public void Initialize(int buildingCount)
    {
        eraCount = eras.Length;
        
        // This only logs; execution continues and builds a table with no eras.
        if (eraCount == 0)
        {
            Debug.LogError("[ArtDesign] eras can't be empty");
        }

        // The fixed sizes require buildingCount to be at most 13. A larger count makes the
        // producer writes below go out of range.
        sprites = new Sprite[eraCount, 14, 8];
        
        workerSpriteCount = workerSprites.Length;
        
        for (int eraRank = 0; eraRank < eraCount; ++eraRank)
        {
            EraArt era = eras[eraRank];

            // This only logs. An era with fewer producers than buildingCount then fails with an
            // out-of-range index in the loop below.
            if (era.producers.Length != buildingCount)
            {
                Debug.LogError("[ArtDesign] era " + eraRank + " doesn't have the right number of producers");
            }

            sprites[eraRank, 0, 0] = era.settlement;
            sprites[eraRank, 0, 1] = era.prestigeBuilding;
            sprites[eraRank, 0, 2] = era.runArchive;
            sprites[eraRank, 0, 3] = era.shopBuilding;

            for (int districtRank = 0; districtRank < buildingCount; ++districtRank)
            {
                ProductionDistrictArt producer = era.producers[districtRank];

                sprites[eraRank, 1 + districtRank, 0] = producer.main;
                sprites[eraRank, 1 + districtRank, 1] = producer.automator;
                sprites[eraRank, 1 + districtRank, 2] = producer.coinUpgrade;
                sprites[eraRank, 1 + districtRank, 3] = producer.gemUpgrade;
                sprites[eraRank, 1 + districtRank, 4] = producer.scienceUpgrade;
            }

            // Fallback chains forward. If eras 1 and 2 both leave the shop sprite null, era 1
            // takes era 0's and era 2 then takes that same sprite from era 1.
            if (eraRank > 0)
            {
                for (int x = 0; x < sprites.GetLength(1); ++x)
                {
                    for (int y = 0; y < sprites.GetLength(2); ++y)
                    {
                        if (sprites[eraRank, x, y] == null)
                        {
                            sprites[eraRank, x, y] = sprites[eraRank - 1, x, y];
                        }
                    }
                }
            }
        }
    }

    public Sprite GetSprite(int era, int district, int building)
    {
        // Only the upper bound is clamped. With 5 eras, era 7 reads era 4.
        if (era >= eraCount)
        {
            era = eraCount - 1;
        }

        return sprites[era, district, building];
    }

    public Sprite GetSprite(int district, int building)
    {
        // The clamp is written back to the static, so it stays in effect for later calls.
        if (CACHE_ERA >= eraCount)
        {
            CACHE_ERA = eraCount - 1;
        }

        return sprites[CACHE_ERA, district, building];
    }

    public Sprite GetWorkerSprite(int era, int rank)
    {
        // Ranks past the end reuse the last worker sprite. The count is cached by Initialize.
        if (rank >= workerSpriteCount)
        {
            rank = workerSpriteCount - 1;
        }

        return workerSprites[rank];
    }

    public Sprite GetDistrictIcon(int rank)
    {
        // Ranks past the end reuse the last district icon.
        if (rank >= districtIcons.Length)
        {
            rank = districtIcons.Length - 1;
        }

        return districtIcons[rank];
    }

    public static void SetCacheEra(int era)
    {
        CACHE_ERA = era;
    }
}

[Serializable]
public class EraArt
{
    public Sprite settlement;
    public Sprite runArchive;
    public Sprite prestigeBuilding;
    public Sprite shopBuilding;
    public ProductionDistrictArt[] producers;
}

[Serializable]
public class ProductionDistrictArt
{
    public Sprite main;
    public Sprite automator;
    public Sprite coinUpgrade;
    public Sprite gemUpgrade;
    public Sprite scienceUpgrade;
}
