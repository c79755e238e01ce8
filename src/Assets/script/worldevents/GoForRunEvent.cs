/*
 * A world event that is never a precondition and never counts as already done. Any RUN_OCCURED
 * change meets it, raids included, because the kind of run is not checked.
 */
using System;
using System.Collections.Generic;

// Occurs when the player's run is applied to the world.
[Serializable]
public class GoForRunEvent : WorldEvent
{
    public GoForRunEvent(string id, string tag) : base(id, tag)
    {
    }

    public override bool isCondition { get { return false; } }
    public override string description { get { return "go for a run"; } }

    public override void beforeAction()
    {
    }

    public override bool afterActionHasOccured(List<StateChange> changes)
    {
        return changes.Find(c => c.type == StateChangeType.RUN_OCCURED) != null;
    }

    public override bool hasOccured()
    {
        return false;
    }
}
