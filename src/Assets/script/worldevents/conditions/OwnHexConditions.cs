/*
 * Two condition-style world events about the hexes a player holds: one checks a total hex count,
 * the other stores a required count per terrain type and builds goal text from it. Both report
 * isCondition true. Their afterActionHasOccured ignores the change list and defers to hasOccured,
 * so they read current state rather than what the action changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OwnHexCondition : WorldEvent
{
    [SerializeField] int hexCount;

    public OwnHexCondition(string id, string tag, int hexCount) : base(id, tag)
    {
        this.hexCount = hexCount;
    }

    public override bool isCondition { get { return true; } }
    public override string description
    {
        get
        {
            return "own " + hexCount + " hexes";
        }
    }

    public override void beforeAction()
    {

    }

    public override bool afterActionHasOccured(List<StateChange> changes)
    {
        return hasOccured();
    }

    public override bool hasOccured()
    {
        // With no current player the condition is not met. For example, a hexCount of 5 is met
        // once the player owns 5 or more hexes.
        return state.currentPlayer != null && state.currentPlayer.HexCount >= hexCount;
    }
}

[System.Serializable]
public class OwnHexesCondition : WorldEvent
{
    [SerializeField] Dictionary<TerrainType, int> quantities;

    public OwnHexesCondition(string id, string tag, Dictionary<TerrainType, int> quantities) : base(id, tag)
    {
        this.quantities = quantities;
    }

    public override bool isCondition { get { return true; } }
    public override string description
    {
        get
        {
            string desc = "own ";
            foreach (var kvp in quantities)
            {
                // Each entry appends text such as "3 <terrain name> hex, ", in the dictionary's
                // enumeration order.
                desc += kvp.Value + " " + GameDesign.design.terrainInfos[kvp.Key].name + " hex, ";
            }
            // The trailing separator is removed. An empty dictionary adds no separator, so the
            // text stays "own ".
            if (desc.EndsWith(", "))
            {
                desc = desc.Substring(0, desc.Length - 2);
            }
            return desc;
        }
    }

    public override void beforeAction()
    {

    }

    public override bool afterActionHasOccured(List<StateChange> changes)
    {
        return hasOccured();
    }

    public override bool hasOccured()
    {
        Debug.LogError("[OwnHexesCondition] Broken");
        return false;
    }
}
