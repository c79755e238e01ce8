/*
 * Serves as the root design asset. Initialize publishes it in a static field and then initializes
 * the graphics, art and economy designs in that order. Last, it indexes the terrain list by type.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GameDesign", menuName = "GameDesign", order = 1)]
public class GameDesign : ScriptableObject
{
    private delegate T2 GetType<in T1, out T2>(T1 val);

    public static GameDesign design;

    public GraphicsDesign graphicsDesign;
    public ArtDesign artDesign;
    public EconomyInfo economy;
    public IAPList IAPs;

    public int premiumStartBalance;
    public float runCooldown;
    public float runDuration;
    public int premiumPerRunCooldownHour;
    public int premiumForDoubling;
    public int maxHeart;
    public float hourPerHeart;
    public int premiumPerHeart;
    public TerrainInfo[] terrains;
    public Dictionary<TerrainType, TerrainInfo> terrainInfos;

    public void Initialize()
    {
        // The static is assigned before the sub-designs initialize.
        design = this;
        graphicsDesign.Initialize();
        // The art table is sized by the economy's fixed building count.
        artDesign.Initialize(Economy.BUILDING_COUNT);
        economy.Initialize();
        InitGameDesignDict(terrains, out terrainInfos, defaultInfo => defaultInfo.type);
    }

    /// <summary>
    /// Builds a dictionary from an array using a key selector. For a repeated key, only the first
    /// item is kept and each later one is logged and skipped.
    /// </summary>
    private void InitGameDesignDict<T1, T2>(T1[] customArray, out Dictionary<T2, T1> customDict,
        GetType<T1, T2> getType)
    {
        customDict = new Dictionary<T2, T1>();

        foreach (var item in customArray)
        {
            T2 key = getType(item);

            if (customDict.ContainsKey(key))
            {
                Debug.LogError("Redundant custom asset for type=" + key);
                continue;
            }

            customDict[key] = item;
        }
    }
}
