/*
 * Draws an in-game debug panel with Unity's immediate-mode GUI, active only when Consts.DEBUG or
 * Consts.INTERNAL is set. Start registers a single static instance and maps each section name to
 * an array of page-drawing methods. OnGUI then draws the navigation row and calls the page picked
 * by section and page on every GUI pass. The static helpers Label, Button, TextField and IntField
 * stack controls downward by advancing the shared static currentY, which OnGUI resets before each
 * pass. Pages read and change game state through stateManager, worldState, its economy and
 * currentPlayer, and Shift+B or the corner button toggles the panel together with overlayImage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using PRISAREN.Location;

public class DebugConsoleView : PRISARENMonoBehaviour {
    /// <summary>
    /// Gates the page content behind the password field; Start sets it to true whenever the console
    /// is available, so the password prompt only appears if that changes.
    /// </summary>
    private  bool loggedIn = false;
    public bool show = false;
    /// <summary>
    /// Index into the selected section's Action array; every array built in Start holds one action,
    /// so only 0 is in range.
    /// </summary>
    private int page = 0;
    public Image overlayImage;
    public static DebugConsoleView instance;

    // State for QA panel
    private string password = string.Empty;
    private string section = "QA tools";
    /// <summary>
    /// Multiplier shared by the hour, day and month buttons in QA1.
    /// </summary>
    private int timeSimulated = 1;
    private int runHexSimulated = 20;

    // State for General panel
    private static float currentY = 10f;
    private float targetLat = 0f;
    private float targetLon = 0f;
    /// <summary>
    /// The raw text is kept separately from the parsed floats so that partial input such as "-" or
    /// "1." survives between GUI passes.
    /// </summary>
    private string targetLatText = "0";
    private string targetLonText = "0";

    /// <summary>
    /// Counted in hours; QA1 divides by 24 to show days.
    /// </summary>
    private long totalTimeSimulated = 0;

    private bool isAvailable;

    private Dictionary<string, Action[]> sections;

    void Start()
    {
        // Availability is computed once and then gates the shortcut, the corner button and the
        // login state.
        this.isAvailable = Consts.DEBUG || Consts.INTERNAL;

        // A second console logs an error and removes its own component, leaving the first
        // registered instance in charge.
        if (DebugConsoleView.instance != null)
        {
            Debug.LogError("[DebugConsoleView] There should only be one DebugConsoleView, destroying this one.");
            Destroy(this);
            return;
        }
        DebugConsoleView.instance = this;

        // Keys must match the strings assigned by the navigation buttons in OnGUI, otherwise the
        // lookup in OnGUI throws KeyNotFoundException.
        this.sections = new Dictionary<string, Action[]> {
            { "QA tools", new Action[] { QA1 } },
            { "General",  new Action[] { GeneralPage1 } },
            { "Player",   new Action[] { PlayerPage1 } },
            { "Flags",   new Action[] { FlagsPage1 } },
            { "Run",   new Action[] { RunPage1 } },
            { "Events",   new Action[] { Events1} },
            { "Building",   new Action[] { BuildingPage1 } }
        };

        loggedIn = this.isAvailable;
    }

    // hide/show panel with Shift+B
    void Update()
    {
        // GetKey checks that Shift is held while GetKeyDown fires only on the frame B goes down,
        // so one press toggles once.
        if (this.isAvailable &&
            Input.GetKey(KeyCode.LeftShift) &&
            Input.GetKeyDown(KeyCode.B))
        {
            this.show = !this.show;
            this.overlayImage.gameObject.SetActive(this.show);
        }
    }

    void OnGUI()
    {
        if (show)
        {
            // Moving the overlay to the last sibling makes it render above the other UI under the
            // same parent.
            overlayImage.transform.SetAsLastSibling();
            GUI.skin.label.fontSize = 20;

            // OnGUI runs several times per frame (layout and repaint events), so the cursor must
            // restart at zero or controls would drift further down with each pass.
            currentY = 0f;
            GUI.Label(new Rect(20, 20 + currentY, UnityEngine.Screen.width - 40, 30), "DEBUG CONSOLE");
            currentY += 60f;
            GUI.Box(new Rect(10, 10, UnityEngine.Screen.width - 20, UnityEngine.Screen.height - 20), string.Empty);
            
            if (!loggedIn)
            {
                this.password = GUI.TextField(new Rect(20, currentY, UnityEngine.Screen.width - 40, 30), this.password);
                if (GUI.Button(new Rect(90, currentY + 30, UnityEngine.Screen.width - 180, 30), "CONNECT"))
                {
                    // Only an exact match of the typed text logs in; a wrong value leaves the
                    // prompt in place.
                    if (this.password == "DEBUG_CONSOLE_PASSWORD") loggedIn = true;
                }
            }
            else {
                // Navigation between pages
                if(GUI.Button(new Rect(20, currentY, 70, 30), "QA TOOLS")) {
                    this.section = "QA tools";
                }
                if(GUI.Button(new Rect(90, currentY, 70, 30), "GENERAL")) {
                    this.section = "General";
                }
                if(GUI.Button(new Rect(160, currentY, 70, 30), "PLAYER")) {
                    this.section = "Player";
                }
                if(GUI.Button(new Rect(230, currentY, 70, 30), "FLAGS")) {
                    this.section = "Flags";
                }
                if(GUI.Button(new Rect(300, currentY, 70, 30), "RUN")) {
                    this.section = "Run";
                }
                if(GUI.Button(new Rect(370, currentY, 70, 30), "EVENTS")) {
                    this.section = "Events";
                }
                if(GUI.Button(new Rect(440, currentY, 70, 30), "HEX")) {
                    // The HEX button opens the page registered under the "Building" key.
                    this.section = "Building";
                }
                // Moves below the 30-pixel navigation row before the page draws.
                currentY += 30;

                // Page content
                this.sections[this.section][this.page]();

                // Hide menu button
                if (GUI.Button(new Rect(60, UnityEngine.Screen.height - 60, UnityEngine.Screen.width - 90, 40), "HIDE"))
                {
                    // The GUI hides at once, while the overlay image is switched off 0.3 seconds
                    // later through DoAfterDelay.
                    show = false;
                    DoAfterDelay(0.3f, () =>
                    {
                        overlayImage.gameObject.SetActive(false);
                    });
                }
            }
        }
        else if (this.isAvailable) {
            // Show menu button
            if (GUI.Button(new Rect(UnityEngine.Screen.width - 60, 0, 60, 30), "Console"))
            {
                show = true;
                overlayImage.gameObject.SetActive(true);
            }

            // The configuration labels appear only in DEBUG builds, not in INTERNAL ones, even
            // though the Console button shows in both.
            if (Consts.DEBUG)
            {
                // Show configuration
                bool loggedIn = stateManager.IsLoggedIn();
                // Text turns black for these labels and is reset to white below so other GUI drawn
                // later is unaffected.
                GUI.contentColor = Color.black;
                GUI.Label(new Rect(10, 80, 500, 30), string.Format("server={0}", PRISAREN.API.Resource.BASE_URL));
                GUI.Label(new Rect(10, 110, 200, 30), string.Format("logged in? {0}", loggedIn));
                if (loggedIn && currentPlayer != null)
                {
                    GUI.Label(new Rect(10, 140, 500, 30), string.Format("logged in as {0}", currentPlayer.email));
                }
                GUI.contentColor = Color.white;
            }
        }
    }

    /// <summary>
    /// Joins the pair as "Name=Value"; a null value yields "Name=" through string concatenation.
    /// </summary>
    static void NameAndValue(string Name, object Value)
    {
        Label(Name + "=" + Value);
    }

    /// <summary>
    /// Each label takes a full-width 30-pixel row.
    /// </summary>
    static void Label(string text) {
        GUI.Label(new Rect(20, 20 + currentY, UnityEngine.Screen.width - 40, 30), text);
        currentY += 30f;
    }

    static bool Button(string text) {
        bool retVal = GUI.Button(new Rect(20, 20 + currentY, UnityEngine.Screen.width - 40, 30), text);
        currentY += 30f;
        return retVal;
    }

    static string TextField(string name, string text) {
        GUI.Label(new Rect(20, 20 + currentY, 100, 30), name);
        string newValue = GUI.TextField(new Rect(120, 20 + currentY, UnityEngine.Screen.width - 140, 30), text);
        currentY += 30f;
        return newValue;
    }

    /// <summary>
    /// Example: typing "12" returns 12, clearing the field returns 0, and typing "12a" returns the
    /// previous value, so an unparsable keystroke is discarded.
    /// </summary>
    static int IntField(string name, int value) {
        GUI.Label(new Rect(20, 20 + currentY, 100, 30), name);
        string text = GUI.TextField(new Rect(120, 20 + currentY, UnityEngine.Screen.width - 140, 30), value.ToString());
        currentY += 30f;
        int newIntValue;
        if (Int32.TryParse(text, out newIntValue)) {
            return newIntValue;
        } else if (String.IsNullOrEmpty(text)) {
            return 0;
        } else {
            return value;
        }
    }

    /// <summary>
    /// Time is passed to Simulate in milliseconds while totalTimeSimulated tracks hours.
    /// </summary>
    void QA1() {
        Economy economy = stateManager.worldState.economy;

        Label("Simulate time. Current simulated duration=" + (totalTimeSimulated / 24f) + " days");
        this.timeSimulated = IntField("Duration", this.timeSimulated);

        if (Button("Simulate " + this.timeSimulated + " hours")) {
            // The long literals keep the product in 64 bits; for example 2 hours gives 2 * 3600 *
            // 1000 = 7,200,000 ms and adds 2 to the hour total.
            economy.Simulate (this.timeSimulated * 3600L * 1000L);
            this.totalTimeSimulated += this.timeSimulated;
        }
        if (Button("Simulate " + this.timeSimulated + " days")) {
            economy.Simulate (this.timeSimulated * 24L * 3600L * 1000L);
            this.totalTimeSimulated += 24 * this.timeSimulated;
        }
        if (Button("Simulate " + this.timeSimulated + " months")) {
            // A month counts as 30 days; one month is 2,592,000,000 ms, which would overflow a
            // 32-bit int without the long literals.
            economy.Simulate (this.timeSimulated * 30L * 24L * 3600L * 1000L);
            this.totalTimeSimulated += 24* 30 * this.timeSimulated;
        }

        Label("Simulate run");
        this.runHexSimulated = IntField("Hexes", this.runHexSimulated);
        if (Button("Simulate " + this.runHexSimulated + " hexes run")) {
            // The coins a run over that many hexes would yield are computed by the economy and
            // then credited directly.
            BigInteger coinsWon = economy.GetCoinsCollectedDuringRun (this.runHexSimulated);
            economy.AddCoins (coinsWon);
        }
        if (Button("Get more hexes")) {
            if (stateManager.currentPlayer.HasSettlement()) {
                int x0 = stateManager.currentPlayer.settlementX;
                int y0 = stateManager.currentPlayer.settlementY;
                // Covers an 11 by 11 square (121 cells) centred on the settlement, adding 1 CP for
                // the current player in each cell; nothing happens without a settlement.
                for (int x = x0 - 5; x <= x0 + 5; ++x) {
                    for (int y = y0 - 5; y <= y0 + 5; ++y) {
                        stateManager.worldState.AddCP (x, y, 1, this.currentPlayer.userId);
                    }
                }
            }
        }

        Label ("Gems");
        if (Button("Gain 1000 gems")) {
            stateManager.worldState.AddPremiumToCurrentPlayer(1000);
        }
        // Consumes exactly the current premium balance, bringing it to zero.
        if (Button("Remove all gems")) {
            stateManager.worldState.ConsumePremiumOfCurrentPlayer(currentPlayer.premium);
        }
    }

    void GeneralPage1() {
        Label ("Client state");
        // Shows READY once initialization is done, otherwise the name of the last manager that
        // finished.
        NameAndValue ("initialization state", mainManager.isReady ? "READY" : ("Just init " + mainManager.lastManagerInitialized));
        Label ("Account");
        NameAndValue ("user Id", currentPlayer != null ? currentPlayer.userId : null);
        if (currentPlayer != null)
        {
            NameAndValue ("account created with app version", currentPlayer.accountCreatedInMajor.ToString() + "." + currentPlayer.accountCreatedInMinor.ToString());
        }
        NameAndValue ("Is logged in (as in 'session token' stored) ?", this.stateManager.IsLoggedIn());
        NameAndValue ("Is linked to email account?", this.stateManager.IsLinkedToEmail());
        if( Button ("Send to server") ) { 
                stateManager.worldState.sendToServerASAP = true; 
        }

        Label ("Lat lon");
        targetLatText = TextField ("target lat", targetLatText);
        targetLonText = TextField ("target lon", targetLonText);
        // The parse results are ignored; on failure TryParse sets the target to 0, so the Go
        // button then points at 0.
        float.TryParse(targetLatText, out targetLat);
        float.TryParse(targetLonText, out targetLon);
        if (Button ("Go to lat=" + targetLat + " lon=" + targetLon)) {
            uiManager.CenterOnLatLon(targetLat, targetLon, true);
        }
    }

    void PlayerPage1()
    {
        Label("Resources");
        if (Button("add 100 gems")) {
			stateManager.worldState.AddPremiumToCurrentPlayer (100);
        }
        if (Button("remove all gems")) {
            stateManager.worldState.ConsumePremiumOfCurrentPlayer(currentPlayer.premium);
        }

        // The coin balance is re-read on every GUI pass, so the label reflects the buttons below
        // immediately.
        NameAndValue("coins", stateManager.worldState.economy.GetCoin());
        if (Button("add 100 coins")) {
            stateManager.worldState.economy.AddCoins(100L);
        }
        if (Button("add 1000 coins")) {
            stateManager.worldState.economy.AddCoins(1000L);
        }
        if (Button("add 10,000 coins")) {
            stateManager.worldState.economy.AddCoins(10000L);
        }
        if (Button("add 1,000,000 coins")) {
            stateManager.worldState.economy.AddCoins(1000000L);
        }
        if (Button("add 1,000,000,000 coins")) {
            stateManager.worldState.economy.AddCoins(1000000000L);
        }
        if (Button("add 1,000,000,000,000 coins")) {
            stateManager.worldState.economy.AddCoins (1000000000000L);
        }
        if (Button("add 1e18 coins")) {
            stateManager.worldState.economy.AddCoins (1000000000000000000L);
        }
        if (Button("add a lot of coins")) {
            // This amount exceeds the long range, so it is built from a string as a BigInteger.
            stateManager.worldState.economy.AddCoins (new BigInteger("1000000000000000000000000000000000000"));
        }
        if (Button("remove all coins")) {
            stateManager.worldState.economy.RemoveAllCoins();
        }
        if (Button("Lose every hearts")) {
            stateManager.worldState.ConsumeAllHeart();
        }
        if (Button("Force prestige")) {
            stateManager.worldState.economy.Force_Prestige();
        }

        Label("Empire");
        NameAndValue("hexes count", currentPlayer.HexCount);
        NameAndValue("has settlement?", currentPlayer.HasSettlement());
        HexModel hex = stateManager.worldState.GetSettlementHex();
        // Button comes first in the condition so it is always drawn and advances currentY, even
        // when there is no settlement hex.
        if ( Button("Increase stronghold CP") && hex != null) {
            this.stateManager.worldState.AddCP(hex.x, hex.y, 1, this.currentPlayer.userId);
        }
        if (hex != null) {
            NameAndValue("stronghold CP", hex.playerHex.CP);
        }
    }

    void FlagsPage1()
    {
        NameAndValue("Current tutorial", this.uiManager.currentTutorial);

        Label("Upcoming tutorial steps: ");
        // Lists the tutorial manager's upcoming steps, one row each.
        foreach (string step in TutorialManager._instance.upcomingTutorials) {
            Label("- " + step);
        }

        Label("Pending tutorial steps: ");
        foreach (string step in TutorialManager._instance.pendingTutorials) {
            Label("- " + step);
        }
    }

    void RunPage1()
    {
        NameAndValue("Run state", this.stateManager.runState.state);
        NameAndValue("run - max speed", this.stateManager.runState.maxSpeed);
        NameAndValue("run - average speed", this.stateManager.runState.averageSpeed);
        NameAndValue("run - speed", this.stateManager.runState.currentSpeed);
        NameAndValue("Run cooldown", this.stateManager.worldState.GetRunCooldown().ToString());

        // Splits may be null, in which case only the heading is shown; numbering starts at 1.
        List<int> splits = this.stateManager.runState.splits;
        Label("Splits");
        if (splits != null)
        {
            int index = 1;
            foreach (int split in splits)
            {
                NameAndValue("split " + index, split);
                index++;
            }
        }
    }

    void Events1() {
        Label("Tracked: ");
        foreach (WorldEvent evenement in this.stateManager.worldState.events.GetAllTracked()) {
            Label(evenement.GetType().Name + ": " + evenement.eventId + "[" + evenement.tag + "]");
        }
        // An empty label acts as a 30-pixel spacer between the two lists.
        Label("");
        Label("Occured");
        foreach (WorldEvent evenement in this.stateManager.worldState.events.GetAllOccured()) {
            Label(evenement.GetType().Name + ": " + evenement.eventId + "[" + evenement.tag + "]");
        }
    }

    private void BuildingPage1()
    {
        // Shows details for the hex currently selected in the UI state.
        HexModel hex = this.stateManager.uiState.selectedHex;
        if (hex == null)
        {
            Label("No hex selected");
        }
        else
        {
            // A hex without playerHex keeps a null owner and 0 CP.
            string owner = null;
            int cp = 0;
            if (hex.playerHex != null)
            {
                owner = hex.playerHex.ownerId;
                cp = hex.playerHex.CP;
            }
            
            NameAndValue("Terrain type", hex.terrainType);
            NameAndValue("X", hex.x);
            NameAndValue("Y", hex.y);
            NameAndValue("Running points", cp);
            NameAndValue("Owned by current player?", owner == currentPlayer.userId);
            if (Button("Add 1 CP (for the current player)"))
            {
                stateManager.worldState.AddCP(hex.x, hex.y, 1, currentPlayer.userId);
            }

            if (Button("Add 1 CP in surrounding"))
            {
                // Covers a 7 by 7 square (49 cells) around the selected hex, adding 1 CP to each
                // for the current player.
                for (int x = hex.x-3; x <= hex.x+3; ++x)
                {
                    for (int y = hex.y-3; y <= hex.y+3; ++y)
                    {
                        stateManager.worldState.AddCP(x, y, 1, currentPlayer.userId);
                    }
                }
            }

            if (Button("Remove 1 CP"))
            {
				stateManager.worldState.AddCP (hex.x, hex.y, -1, currentPlayer.userId);
            }
            if (Button("Lose hex"))
            {
                // Subtracts the hex's full CP from its owner; for example a hex with 5 CP gets
                // AddCP(x, y, -5, owner).
                stateManager.worldState.AddCP(hex.x, hex.y, -cp, owner);
            }
            // The castle condition is checked first, so the castle buttons are not drawn at all
            // for hexes without a castle.
            if (hex.castle != null && Button("Capture castle"))
            {
                stateManager.worldState.ClaimCastle(hex.x, hex.y);
            }
            if (hex.castle != null && Button("Lose castle"))
            {
				stateManager.worldState.LoseCastle(hex.x, hex.y);
            }
        }
    }
}
