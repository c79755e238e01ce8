/*
 * One hex of the world grid, keyed by its coordinates, holding its terrain and the optional
 * castle, chest, crate, barbarian camp and player ownership on it. Until SetMeshesAndUpdate runs,
 * initialized is false and the road and water lists are empty. That call takes the lists from a
 * HexResource and then derives the terrain and coast flags from the water coverage.
 */
using System;
using System.Collections.Generic;
using PRISAREN.API;
using UnityEngine;

// A hex of the world grid: its terrain, what stands on it and who owns it.
[Serializable]
public class HexModel
{
    public int x;
    public int y;
    public TerrainType terrainType;
    public bool isCoast;
    public bool forest;

    public PlayerHexModel playerHex;
    public CastleModel castle;
    public ChestModel chest;
    public CrateModel crate;
    public BarbarianCampModel barbarian;

    // road and water meshes, once known
    public bool initialized;
    public List<int> roadTris;
    public List<Vector2> roadVertices;
    public List<int> waterTris;
    public List<Vector2> waterVertices;
    public float waterCoverage;

    public int key { get { return Key(x, y); } }

    // never 0 (0 means "no key" to the map)
    public static int Key(int x, int y)
    {
        // x times 65536 plus y offset by 32768: (0, 0) gives 32768 and (1, 0) gives 98304.
        return unchecked(x * 65536 + y + 32768);
    }

    public static int Key(Point p)
    {
        return Key(p.x, p.y);
    }

    public static HexModel CreateHex(int x, int y, TerrainType terrainType)
    {
        return new HexModel { x = x, y = y, terrainType = terrainType, initialized = false };
    }

    public void SetMeshesAndUpdate(HexResource resource)
    {
        roadTris = resource.roadTris;
        roadVertices = resource.roadVertices;
        waterTris = resource.waterTris;
        waterVertices = resource.waterVertices;
        waterCoverage = resource.waterCoverage;
        initialized = true;

        // Coverage above 0.5 turns the hex to Water for good, since nothing here sets it back.
        // Coverage of 0.3 keeps the terrain and marks the hex as coast, and 0 leaves isCoast
        // false.
        bool mostlyWater = waterCoverage > 0.5f;
        if (mostlyWater)
        {
            terrainType = TerrainType.Water;
        }
        isCoast = !mostlyWater && waterCoverage > 0f;
    }
}
