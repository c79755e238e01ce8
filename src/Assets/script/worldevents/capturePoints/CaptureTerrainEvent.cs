/*
 * A world event for capturing terrain: it is met when any control-point change recorded by an
 * action lands on a hex of the stored terrain type. It is not a standing condition, so hasOccured
 * stays false and only the change list passed after an action counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CaptureTerrainEvent : WorldEvent
{

    [SerializeField] TerrainType terrainType;
    public CaptureTerrainEvent(string id, string tag, TerrainType type) : base(id, tag)
    {
        terrainType = type;
    }

    public override bool isCondition { get { return false; } }
    public override string description
    {
        get
        {
            return "capture a " + GameDesign.design.terrainInfos[terrainType].name;
        }
    }

    public override void beforeAction()
    {

    }

    public override bool afterActionHasOccured(List<StateChange> changes)
    {
        // The cast assumes each CONTROL_POINTS_CHANGE entry is a HexChange. Find returns null when
        // nothing matches, including for an empty list, which yields false.
        return changes.Find((c) => c.type == StateChangeType.CONTROL_POINTS_CHANGE && (c as HexChange).hex.terrainType == terrainType) != null;
    }

    public override bool hasOccured()
    {
        return false;
    }
}
