/*
 * A world event that is never a precondition and never counts as already done. It is met only when
 * the change list holds a RUN_OCCURED change whose run is a raid.
 */
using System;
using System.Collections.Generic;

// Occurs when the player's raid on another empire is applied to the world.
[Serializable]
public class GoForRaidEvent : WorldEvent
{
    public GoForRaidEvent(string id, string tag) : base(id, tag)
    {
    }

    public override bool isCondition { get { return false; } }
    public override string description { get { return "raid another empire"; } }

    public override void beforeAction()
    {
    }

    public override bool afterActionHasOccured(List<StateChange> changes)
    {
        return changes.Find(c => c.type == StateChangeType.RUN_OCCURED && (c as RunOccured).run.isRaid) != null;
    }

    public override bool hasOccured()
    {
        return false;
    }
}
