/*
 * Bridges the run state and a paired watch. Run start, each hex walked and run submission are
 * forwarded through WatchConnector.SendMessage as a payload plus a message type. A "startRun" or
 * "stopRun" arriving from the watch opens the run screen or ends the run.
 */
using UnityEngine;

public class WatchManager : BaseManager {

    #region monobehaviour

    public WatchManager()
    {
    }
        
    // run on start
    public override void Init(System.Action onInit)
    {
        // add listeners
        stateManager.runState.onRunStarted += HandleRunStart;
        // Init must run before any run begins, or these events reach no handler.
        stateManager.runState.onWalkOnHex += HandleWalkOnHex;
        stateManager.runState.onRunSubmit += HandleRunSubmit;

        // inited
        onInit();
    }
        
    // called every frame interval
    public override void Update()
    {

    }

    #endregion
    
    #region Watch Connector Handlers

    public void HandleRunStart()
    {
        WatchConnector.SendMessage("startRun", "startRun");
    }
        
    public void HandleWalkOnHex(HexModel hex, RunHexModel runHexModel)
    {
        // The payload is the run's total hex count so far, not an identifier of the hex just
        // walked.
        string msg = stateManager.runState.hexesRunThroughCount.ToString();
        WatchConnector.SendMessage(msg, "hexCount");
    }

    public void HandleRunSubmit(RunSummaryModel run)
    {
        WatchConnector.SendMessage("stopRun", "stopRun");
    }

    public void MessageReceived(string message)
    {
        // Matching is exact and case-sensitive; any other message is ignored.
        if (message == "startRun")
        {
            uiManager.SwitchToRun(false, true);
        }
        else if (message == "stopRun")
        {
            stateManager.runState.EndRun();
        }
    }
    
    #endregion

}
