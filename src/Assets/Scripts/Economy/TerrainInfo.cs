/*
 * Serializable pairing of a terrain type with a name.
 */
using System;

[Serializable]
public class TerrainInfo
{
    public TerrainType type;
    public string name;
}
