/*
 * Holds the player's world and economy state and exposes the game actions that change them. Most
 * mutations go through Run, which clears the world's change list, performs one WorldContainer
 * call, gives the resulting StateChange list to an optional callback and to the event state, and
 * then converts each change into C# events and reactive subjects for listeners. Loading and saving
 * move an AllPlayerModel between WorldIO and the world, the economy and the event state. Building
 * purchases place a hex automatically, then either finish right away or open the placing UI, which
 * confirms or removes the placement.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using PRISAREN.API;
using UniRx;

public class WorldState : State, PremiumOwner {
	private WorldContainer world;
	private WorldIO io;

	/// <summary>
	/// Request for an immediate server upload. Update passes it to WorldIO and then clears it, so
	/// setting it affects only the next Update.
	/// </summary>
	public bool sendToServerASAP;

	public WorldState() {
		world = new WorldContainer();
		// The event state must exist before the subscription below, because the onWorldEvent add
		// accessor forwards to events.onEvent. WorldIO is built on the same WorldContainer
		// instance, so both see the same hexes.
		events = new WorldEventState(this);
		io = new WorldIO(world);

		onWorldEvent += HandleAchievement;
	}

	/// <summary>
	/// Subscriptions are stored on WorldIO, which raises the event; this class only forwards add
	/// and remove.
	/// </summary>
	public event System.Action<HexModel> onHex {
		add { io.onHex += value; }
		remove { io.onHex -= value; }
	}

	public WorldEventState events { get; private set; }

	public Economy economy { get; private set; }

	public override void Initialize() {
	}

	/// <summary>
	/// Per-frame order: world updates go through Run so their changes reach listeners, then the
	/// economy catches up to the clock, then a pending upload is sent and its flag cleared.
	/// </summary>
	public override void Update() {
		Run(world.Update);

		economy.SimulateUpToCurrent(clockManager.totalMilliseconds);

		io.SendToServerIfNeeded(sendToServerASAP);
		sendToServerASAP = false;

		io.TryCloseMapLoadingPopup();
	}

	/// <summary>
	/// Prepares a loaded AllPlayerModel and installs it. Missing player, empire or economy are only
	/// logged, while missing lists are replaced with empty ones so the loops below can run. Then it
	/// stamps ownership, validates the economy, attaches everything to the current player and
	/// refreshes the castle collection and the subjects.
	/// </summary>
	private void _LoadPlayer(AllPlayerModel allPlayerModel) {
		if(allPlayerModel.player == null) {
			Debug.LogError("[WorldState] Loading player - player can't be null");
		}
		if(allPlayerModel.empire == null) {
			Debug.LogError("[WorldState] Loading player - empire can't be null");
		}
		if(allPlayerModel.economy == null) {
			Debug.LogError("[WorldState] Loading player - economy can't be null");
		}
		if(allPlayerModel.runs == null) {
			Debug.LogWarning("[WorldState] Loading player - runs can't be null");
			allPlayerModel.runs = new List<RunSummaryModel>();
		}
		if (allPlayerModel.externalRuns == null) {
			Debug.LogWarning("[WorldState] Loading player - external runs can't be null");
			allPlayerModel.externalRuns = new List<ExternalRunModel>();
		}
		if (allPlayerModel.events == null) {
			Debug.LogWarning("[WorldState] Loading player - events can't be null");
			allPlayerModel.events = new List<WorldEvent>();
		}
		if (allPlayerModel.castles == null) {
			Debug.LogWarning("[WorldState] Loading player - castles is null");
			allPlayerModel.castles = new List<CastleModel> ();
		}

		// The design's economy info is attached before Validate, which runs on the loaded economy.
		if (allPlayerModel.economy != null) {
			allPlayerModel.economy.economyInfo = GameDesign.design.economy;
		}
		foreach(PlayerHexModel hex in allPlayerModel.empire ?? new List<PlayerHexModel>()) {
			hex.ownerId = allPlayerModel.player.userId;
		}
		if (allPlayerModel.economy != null) {
			allPlayerModel.economy.Validate();
		}

		// Only when both are present can buildings that the economy does not allow be stripped
		// from the empire hexes.
		if (allPlayerModel.empire != null && allPlayerModel.economy != null) {
			RemoveExtraneousBuildings(allPlayerModel.empire, allPlayerModel.economy);
		}

		foreach(RunSummaryModel run in allPlayerModel.runs) {
			run.playerId = allPlayerModel.player.userId;
		}

		PlayerModel player = allPlayerModel.player;
		player.runs = allPlayerModel.runs;
		player.externalRuns = allPlayerModel.externalRuns;
		player.empireHexes = allPlayerModel.empire;
		player.castles = allPlayerModel.castles;
		player.reactCastles = reactCastles;
		this.world.AddCurrentPlayer(player, true);
		this.world.AddPlayerCastles (player.castles);
		this.events.Load(allPlayerModel.events);
		// On the first load the deserialized economy becomes this state's economy and is bound to
		// the design. On later loads the existing instance stays and is reset from the loaded
		// data. The "Should not happen" path builds a fresh economy from the current seconds.
		if(this.economy == null) {
			Economy loadedEconomy = allPlayerModel.economy;
			if (loadedEconomy == null) {
				Debug.LogWarning ("Should not happen");
				this.economy = new Economy (this.seconds, GameDesign.design.economy, this);
			} else {
				this.economy = loadedEconomy;
				this.economy.Load(GameDesign.design.economy, this);
			}
		}
		else if (allPlayerModel.economy != null) {
			economy.Reset(allPlayerModel.economy);
		}
		// Only castles whose ownerName equals the player's name count toward the economy's castle
		// count. For example, 3 cached castles with 2 still owned by the player give a count of 2.
		this.economy.ChangeCastleCount (player.castles.Count(c => c.ownerName == player.name));
		// reactCastles is rebuilt from scratch, so observers see a Clear followed by one Add per
		// castle.
		this.reactCastles.Clear ();
		foreach (CastleModel c in this.currentPlayer.castles) {
			this.reactCastles.Add (c);
		}
		this.usernameSubject.OnNext (this.currentPlayer.name);
		this.premiumSubject.OnNext (this.currentPlayer.premium);
	}

	/// <summary>
	/// Builds the AllPlayerModel from the current player's own list and economy objects, not
	/// snapshots, so the cache receives whatever state those objects hold at save time. Events are
	/// the only part serialized separately, through events.Save.
	/// </summary>
	private AllPlayerModel _SavePlayer() {
		AllPlayerModel allPlayerModel = new AllPlayerModel {
			player = currentPlayer,
			empire = currentPlayer.empireHexes,
			runs = currentPlayer.runs,
			externalRuns = currentPlayer.externalRuns,
			castles = currentPlayer.castles,
			events = events.Save(),
			economy = economy
		};

		return allPlayerModel;
	}

	/// <summary>
	/// Clears the world and the events. The economy survives as an object and is only reset to the
	/// current seconds, and only if one was ever loaded.
	/// </summary>
	public override void Reset() {
		world.Reset();
		events.Reset();

		if(economy != null) {
			economy.Reset(seconds);
		}
	}

	/// <summary>
	/// There are three paths. With no current player, the player is fetched or created and loaded.
	/// With a player and a logged-in session, the castles are reconciled with the server. Otherwise
	/// it succeeds immediately.
	/// </summary>
	public override void HandleLogin(System.Action success, System.Action failure) {
		if(currentPlayer == null) {
			io.FetchOrCreatePlayer(obj => {
				// The load is skipped if a current player appeared while the request was pending,
				// or if nothing came back. Success is reported in both cases.
				if(currentPlayer == null && obj != null) {
					_LoadPlayer (obj);
				}
				success.Invoke();
			}, _ => {
				failure.Invoke();
			}, this);
		}
		else if(stateManager.IsLoggedIn()) {
			// Locally cached castles, or an empty list, are compared with the server's list. A
			// server error still reports success and leaves the castles unchanged.
			List<CastleModel> cachedCastles = LocalSave.save.GetCastles () ?? new List<CastleModel>();
			CastleResource.CompareAndFindAllForPlayer (MainManager.instance, currentPlayer.name, cachedCastles, (castles) => {
				currentPlayer.castles = castles;
				this.reactCastles.Clear ();
				foreach (CastleModel c in this.currentPlayer.castles) {
					this.reactCastles.Add (c);
				}
				this.world.AddPlayerCastles (castles);
				this.economy.ChangeCastleCount (this.world.CurrentPlayerCastleCount());
				success.Invoke ();
			}, err => {
				success.Invoke();
			});
		}
		else {
			success.Invoke();
		}
	}

	/// <summary>
	/// Nothing is loaded when the cache returns null.
	/// </summary>
	public override void LoadFromCache() {
		AllPlayerModel allPlayerModel = io.LoadFromCache();
		if(allPlayerModel != null) {
			_LoadPlayer(allPlayerModel);
		}
	}

	public override void SaveToCache() {
		io.SaveToCache(_SavePlayer());
	}

	/// <summary>
	/// Restores every building the economy says the empire should own but that is missing. It first
	/// grows the empire by breadth-first search around a start hex so there is room. Then it places
	/// each missing entry, using the settlement path for the (0, 0) entry and automatic placement
	/// for the rest.
	/// </summary>
	public void AddMissingBuildings() {
		List<Point> missing = new List<Point>();
		foreach(Building b in Buildings.AllBuildings()) {
			if (Buildings.EmpireShouldHaveBuilding (this.economy, b.x, b.y) && !HasBuilding(b.x, b.y)) {
				// Here the Point carries a district and a building, not map coordinates;
				// HasBuilding and PlaceBuildingAutomatically read them that way.
				missing.Add((Point)b);
			}
		}

		if (missing.Count > 0) {
			// Target number of new hexes: one per missing building plus 10, minus one for each
			// current empire hex that could still take a castle. For example, 2 missing and 5
			// usable hexes give 12 - 5 = 7 hexes to capture.
			int count = missing.Count + 10;
			foreach (PlayerHexModel h in this.currentPlayer.empireHexes) {
				HexModel hex = GetHex (h.x, h.y);
				if (CanPlaceBuildingForCurrent (hex, Districts.Stronghold, StrongholdBuildings.CASTLE, true) == NoPlacingReason.NONE) {
					count--;
				}
			}

			int settlementX = 0;
			int settlementY = 0;
			if (count > 0) {
				Queue<Point> queue = new Queue<Point> ();
				List<Point> seen = new List<Point> ();
				// The start hex is chosen in order: the device location if the empire is empty,
				// the settlement, or the first empire hex. With an empty empire and no location,
				// the method stops before placing anything.
				if (this.currentPlayer.empireHexes.Count == 0) {
					if (!locationManager.isLocationEnabled) {
						Debug.LogError ("[WorldState] No background tracking..");
						return;
					}
					HexGridMath.LatLonToXY (locationManager.lat, locationManager.lon, out settlementX, out settlementY);
					queue.Enqueue (new Point (settlementX, settlementY));
				} else if (this.currentPlayer.HasSettlement ()) {
					queue.Enqueue (new Point (this.currentPlayer.settlementX, this.currentPlayer.settlementY));
				} else {
					PlayerHexModel h = this.currentPlayer.empireHexes [0];
					queue.Enqueue (new Point (h.x, h.y));
				}

				// Breadth-first expansion. Each dequeued point not yet in the empire gets one
				// control point for the current player through Run. Neighbours not yet seen are
				// queued. The loop stops when the target is reached or after 1000 iterations.
				int maxIteration = 1000;
				for(int i = 0; count > 0 && i < maxIteration; i++) {
					Point p = queue.Dequeue ();

					PlayerHexModel foundHex = this.currentPlayer.empireHexes.Find (h => h.x == p.x && h.y == p.y);
					if (foundHex == null) {
						Run (() => world.AddCP (p.x, p.y, 1, currentPlayer.userId));
						count--;
					}

					foreach (Point n in HexGridMath.GetNeighbours (p.x, p.y)) {
						if (!seen.Contains (n)) {
							queue.Enqueue (n);
						}
					}
					seen.Add (p);
				}
			}

			foreach (Point p in missing) {
				// District 0, building 0 is the settlement. If the start point did not come from
				// the device location, the first empire hex without a building is used instead.
				if (p.x == 0 && p.y == 0) {
					if (settlementX == 0) {
						PlayerHexModel hex = this.currentPlayer.empireHexes.Find (h => !h.HasBuilding ());
						if (hex == null) {
							Debug.LogError ("[WorldState] Couldn't not find a free hex to place the settlement");
							return;
						}
						settlementX = hex.x;
						settlementY = hex.y;
					}
					Run (() => world.PlaceSettlementForCurrent (settlementX, settlementY, true));
				} else {
					this.PlaceBuildingAutomatically (p.x, p.y);
				}
			}
		}
	}

	/// <summary>
	/// Clears the district and building on any empire hex, other than a ruin, that holds a building
	/// the economy cannot have, leaving it empty and not a ruin. Upgrades are initialized only so
	/// the check can run, and are set back to null afterwards.
	/// </summary>
	private static void RemoveExtraneousBuildings (List<PlayerHexModel> empire, Economy economy) {
		if (economy.upgrades == null) {
			economy._InitializeUpgrade();
		}
		foreach (Building build in Buildings.AllBuildings()) {
			PlayerHexModel hex = empire.Find (h => h.district == build.district && h.building == build.building);
			if (hex != null && !hex.isRuin && Buildings.EmpireCantHaveBuilding (economy, build.x, build.y)) {
				Debug.LogWarning ("[WorldState] Remove building because the economy doesn't have it");
				hex.district = -1;
				hex.building = 0;
				hex.isRuin = false;
			}
		}
		economy.upgrades = null;
	}

	public delegate void ControlPointChangeEvent(HexModel hex, bool ownershipChange);
	public delegate void BuildingEvent(HexModel hex);
	public event System.Action onPlaceStronghold;
	public event System.Action<NoPlacingReason, int, int> onFailedToPlaceStronghold;
	public event ControlPointChangeEvent onCPChange;
	public event BuildingEvent onPlaceBuilding;
	public event System.Action<NoPlacingReason> onFailedToPlaceBuilding;
	public event BuildingEvent onRemoveBuilding;
	public event System.Action<int> onMainBump;
	public event System.Action onPremiumChange;
	public event System.Action<IAPModel> onPurchaseSuccess;
	public event System.Action<string> onPurchaseFailure;
	public event System.Action<List<HexModel>> onHexReset;
	public event System.Action onRunningUnlocked;

	public event System.Action<AchievementModel> onAchievementCompleted;
	public event System.Action<AchievementModel> onAchievementTracked;
	public event System.Action onHeartChange;

	public event System.Action onPlaceLibrary;
	public event System.Action onPlaceShop;
	public event System.Action<HexModel> onCollectScience;

	/// <summary>
	/// The castle list is reactive for UI binding. It is rebuilt on load and on login
	/// reconciliation, and _LoadPlayer also assigns it to the current player's reactCastles.
	/// </summary>
	public ReactiveCollection<CastleModel> reactCastles = new ReactiveCollection<CastleModel> ();
	public Subject<string> usernameSubject = new Subject<string> ();
	public Subject<int> premiumSubject = new Subject<int> ();

	public event System.Action<WorldEvent> onWorldEvent {
		add { events.onEvent += value; }
		remove { events.onEvent -= value; }
	}

	/// <summary>
	/// Success is detected by a BUILDING_PLACE entry among the changes this single action produced.
	/// On failure the reason is recomputed for the listener, requiring ownership only when this is
	/// not the initial placement.
	/// </summary>
	public void PlaceSettlementForCurrent(int x, int y, bool initialPlacing) {
		Run(() => world.PlaceSettlementForCurrent(x, y, initialPlacing), changes => {
			if(changes.Find(c => c.type == StateChangeType.BUILDING_PLACE) != null) {
				if(onPlaceStronghold != null) {
					onPlaceStronghold();
				}
			}
			else {
				if(onFailedToPlaceStronghold != null) {
					onFailedToPlaceStronghold(CanPlaceBuildingForCurrent(GetHex(x, y), Districts.Stronghold, StrongholdBuildings.CASTLE, !initialPlacing), x, y);
				}
			}
		});
	}

	/// <summary>
	/// A successful placement raises no event here; onPlaceBuilding is still raised by the general
	/// change dispatch in Run.
	/// </summary>
	public void PlaceBuildingForCurrent(int x, int y, int district, int building) {
		Run(() => world.PlaceBuildingForCurrent(x, y, district, building), changes => {
			if (changes.Find(c => c.type == StateChangeType.BUILDING_PLACE) != null) {
			} else {
				if (onFailedToPlaceBuilding != null) {
					onFailedToPlaceBuilding (CanPlaceBuildingForCurrent (GetHex (x, y), district, building, true));
				}
			}
		});
	}

	/// <summary>
	/// Places a building without player input. A ruin of the same district and building is reused
	/// first, after its stored science is collected. Building 0 is a district's main building and
	/// is placed freely. Any other building needs its district's main hex, which is placed first if
	/// it is missing, and then the building goes on the nearest valid hex.
	/// </summary>
	private bool PlaceBuildingAutomatically(int district, int building) {
		PlayerHexModel ruinHex = currentPlayer.empireHexes.Find(h => h.isRuin && h.district == district && h.building == building);
		if(ruinHex != null) {
			CollectScience(ruinHex);
			Run (() => world.PlaceBuildingForCurrent (ruinHex.x, ruinHex.y, district, building));
			return true;
		}
		else {
			if(building == 0) { // for the settlement find a place directly
				return _PlaceBuildingAutomatically(district, building);
			}
			else { // else the district hex needs to be on the map
				// The district's main building is the hex with that district and building 0.
				PlayerHexModel settlementHex = GetPlayerHexWithDistrictBuilding(district);
				if(settlementHex == null) {
					_PlaceBuildingAutomatically(district, 0); // place the settlement
					settlementHex = GetPlayerHexWithDistrictBuilding(district);
				}
				if(settlementHex == null) {
					Debug.LogError("[WorldState] Can't place building. Main building is missing.");
					return false;
				}
				else {
					return PlaceBuildingClosestTo(settlementHex, district, building);
				}
			}
		}
	}

	/// <summary>
	/// Preference order: the hex currently selected in the UI if it is valid, then the valid hex
	/// nearest the settlement, then the first valid hex found.
	/// </summary>
	private bool _PlaceBuildingAutomatically(int district, int building) {
		HexModel selectedHex = stateManager.uiState.selectedHex;
		if(selectedHex != null && CanPlaceBuildingForCurrent(selectedHex, district, building, true) == NoPlacingReason.NONE) {
			Run (() => world.PlaceBuildingForCurrent (selectedHex.x, selectedHex.y, district, building));
			return true;
		}
		else {
			PlayerHexModel settlementHex = GetPlayerHexWithSettlement();
			if(settlementHex != null) {
				return PlaceBuildingClosestTo(settlementHex, district, building);
			}
			else { // just place somewhere then...
				return PlaceBuildingAnywhere(district, building);
			}
		}
	}

	/// <summary>
	/// Scans every hex that accepts the building and keeps the one with the smallest distance to
	/// closestHex. It returns false if none accepts it.
	/// </summary>
	private bool PlaceBuildingClosestTo(PlayerHexModel closestHex, int district, int building) {
		int minX = 0;
		int minY = 0;
		float minDistance = 1000000f;
		foreach(HexModel hex in GetAllHexes()) {
			if(CanPlaceBuildingForCurrent(hex, district, building, true) == NoPlacingReason.NONE) {
				// Manhattan distance on grid x and y plus a random offset below 0.5, so equally
				// distant hexes are chosen at random. For example, (3, 4) from (1, 1) scores 5
				// plus the offset, and always beats a hex scoring 6.
				float length = Mathf.Abs(hex.x - closestHex.x) + Mathf.Abs(hex.y - closestHex.y) + UnityEngine.Random.Range(0, 0.5f);
				if(length < minDistance) {
					minX = hex.x;
					minY = hex.y;
					minDistance = length;
				}
			}
		}

		// The starting value stays 1000000 only if no hex qualified, because any real score is far
		// smaller.
		if(minDistance != 1000000f) {
			Run (() => world.PlaceBuildingForCurrent (minX, minY, district, building));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes the first valid hex in the enumeration order of GetAllHexes.
	/// </summary>
	private bool PlaceBuildingAnywhere(int district, int building) {
		foreach(HexModel hex in GetAllHexes()) {
			if(CanPlaceBuildingForCurrent(hex, district, building, true) == NoPlacingReason.NONE) {
				Run (() => world.PlaceBuildingForCurrent (hex.x, hex.y, district, building));
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Places the library automatically. When toPlacingUI is set, the player can then confirm it,
	/// which raises onPlaceLibrary, or cancel it, which removes the library again. If it cannot be
	/// placed, the out-of-space popup is shown.
	/// </summary>
	public void PlacePrestigeBuildingForCurrent(bool toPlacingUI) {
		bool success = PlaceBuildingAutomatically(Districts.Stronghold, StrongholdBuildings.LIBRARY);
		if(success) {
			if(toPlacingUI) {
				uiManager.SwitchToPlaceBuilding(
					new PlaceBuildingDescriptor {
						district = Districts.Stronghold,
						building = StrongholdBuildings.LIBRARY,
						canConfirmRightAway = true,
						canCancel = true,
						isMove = false,
						showTopIndication = true,
						onFinish = () => {
							if (onPlaceLibrary != null) {
								onPlaceLibrary ();
							}
							uiManager.SwitchMode<NormalRootController>();
						},
						onCancel = () => {
							Run(() => world.RemoveBuilding(Districts.Stronghold, StrongholdBuildings.LIBRARY));
							uiManager.SwitchMode<NormalRootController>();
						}
					} 
				);
			}
		}
		else {
			SignalOutOfSpace();
		}
	}

	/// <summary>
	/// Same flow as the library, for the shop building, raising onPlaceShop on confirm.
	/// </summary>
	public void PlaceShopBuildingForCurrent(bool toPlacingUI) {
		bool success = PlaceBuildingAutomatically(Districts.Stronghold, StrongholdBuildings.SHOP);
		if(success) {
			if(toPlacingUI) {
				uiManager.SwitchToPlaceBuilding(
					new PlaceBuildingDescriptor {
						district = Districts.Stronghold,
						building = StrongholdBuildings.SHOP,
						canConfirmRightAway = true,
						canCancel = true,
						isMove = false,
						showTopIndication = true,
						onFinish = () => {
							if (onPlaceShop != null) {
								onPlaceShop ();
							}
							uiManager.SwitchMode<NormalRootController>();
						},
						onCancel = () => {
							Run(() => world.RemoveBuilding(Districts.Stronghold, StrongholdBuildings.SHOP));
							uiManager.SwitchMode<NormalRootController>();
						}
					} 
				);
			}
		}
		else {
			SignalOutOfSpace();
		}
	}

	public NoPlacingReason CanPlaceBuildingForCurrent(HexModel hex, int district, int building, bool requireOwnership) {
		return world.CanPlaceBuildingForCurrent(hex, district, building, requireOwnership);
	}

	/// <summary>
	/// A ruin with the matching district and building does not count as having the building.
	/// </summary>
	public bool HasBuilding(int district, int building) {
		PlayerHexModel playerHex = currentPlayer.empireHexes.Find(h => h.district == district && h.building == building);
		return playerHex != null && !playerHex.isRuin;
	}

	public bool CanPlacePrestigeBuilding() {
		return stateManager.worldState.economy.CanPrestige();
	}

	public bool HasPrestigeBuilding() {
		return stateManager.worldState.HasBuilding(Districts.Stronghold, StrongholdBuildings.LIBRARY);
	}

	public bool CanPlaceShop() {
		return stateManager.worldState.economy.GetStructure(1).structureCount > 0;
	}

	public bool HasShop() {
		return stateManager.worldState.HasBuilding(Districts.Stronghold, StrongholdBuildings.SHOP);
	}

	/// <summary>
	/// Stored science is credited to the economy as angels and cleared, so a second call does
	/// nothing. A ruin is removed once its science is taken, and listeners are told the hex changed
	/// without an ownership change.
	/// </summary>
	public void CollectScience(PlayerHexModel playerHex) {
		if(playerHex != null && playerHex.HasStoredScience()) {
			economy.AddAngels(playerHex.storedScience);
			playerHex.storedScience = null;
			if(playerHex.HasBuilding() && playerHex.isRuin) {
				Run(() => world.RemoveBuilding(playerHex.district, playerHex.building));
			}

			HexModel hex = GetHex(playerHex.x, playerHex.y);
			if(onCollectScience != null && hex != null) {
				onCollectScience(hex);
			}
			if(onCPChange != null && hex != null) {
				onCPChange(hex, false);					
			}
		}
	}

	public void AddChestNearSettlement() {
		Run(() => world.AddChestNearSettlement());
	}

	/// <summary>
	/// The gem amount comes from an A/B test value. The chest is cleared at once, but the gems are
	/// credited only after a 2.5-second delay.
	/// </summary>
	public void CollectChest(HexModel hex) {
		int gemsGained = ABTest.Fetch (ABTest.FIRST_GEM_REWARD).GetInt ();
		ResourceRewardPopupView.CreateGemReward (HeaderView.CACHE_gemIndicator, gemsGained);
		DoAfterDelay (2.5f, () => {this.AddPremiumToCurrentPlayer(gemsGained);});
		hex.chest = null;
		if(onCPChange != null && hex != null) {
			onCPChange(hex, false);					
		}
	}

	public void OpenChest(HexModel hex) {
		if(hex.chest != null) {
			hex.chest.isOpen = true;
			if(onCPChange != null && hex != null) {
				onCPChange(hex, false);					
			}
		}
	}

	public HexModel FindOpenChest() {
		return GetAllHexes().FirstOrDefault(h => h.chest != null && h.chest.isOpen);
	}

	/// <summary>
	/// Returns nothing; the request goes through WorldIO, whose results reach subscribers of onHex.
	/// </summary>
	public void GetHexInBounds(int minx, int maxx, int miny, int maxy, bool onlyInEmpire) {
		io.GetHexInBounds(minx, maxx, miny, maxy, onlyInEmpire);
	}

	public HexModel GetHex(int x, int y) {
		return world.GetHex(x, y);
	}

	public IEnumerable<HexModel> GetAllHexes() {
		return world.GetAllHexes();
	}

	/// <summary>
	/// Looks up the empire entry by district and building, then returns the map hex only if that
	/// hex refers to the same PlayerHexModel object.
	/// </summary>
	public HexModel GetBuilding(int district, int building) {
		PlayerHexModel playerHex = currentPlayer.empireHexes.Find(h => h.district == district && h.building == building);
		if(playerHex != null) {
			HexModel hex = GetHex(playerHex.x, playerHex.y);
			if(hex != null && hex.playerHex == playerHex) { // Check reference equality to make sure they point to the same hex
				return hex;
			}
		}
		return null;
	}

	public PlayerHexModel GetPlayerHexWithBuilding(int district, int building) {
		return currentPlayer.empireHexes.Find(h => h.district == district && h.building == building);
	}

	/// <summary>
	/// Building 0 marks a district's main hex.
	/// </summary>
	public PlayerHexModel GetPlayerHexWithDistrictBuilding(int district) {
		return currentPlayer.empireHexes.Find(h => h.district == district && h.building == 0);
	}

	public PlayerHexModel GetPlayerHexWithSettlement() {
		if(!currentPlayer.HasSettlement()) {
			return null;
		}
		return currentPlayer.empireHexes.Find(h => h.x == currentPlayer.settlementX && h.y == currentPlayer.settlementY);
	}

	public HexModel GetCastleHex(CastleModel castle) {
		return GetHex (castle.x, castle.y);
	}

	public void AddCP(int x, int y, int addedPoints, string playerId) {
		Run(() => world.AddCP(x, y, addedPoints, playerId));
	}


	public void AddCPInInitialEmpire(int x, int y, string playerId) {
		foreach(Point p in GetInitialEmpire(x, y)) {
			AddCP(p.x, p.y, 1, playerId);
		}
	}

	/// <summary>
	/// Lazily yields at most two neighbours of (x, y) that could take a district-1 main building,
	/// without needing ownership.
	/// </summary>
	public IEnumerable<Point> GetInitialEmpire(int x, int y) {
		int count = 0;
		foreach(Point p in HexGridMath.GetNeighbours(x, y)) {
			HexModel hex = GetHex(p.x, p.y);
			// Because the enumeration is lazy, AddCPInInitialEmpire's AddCP for one neighbour runs
			// before the next neighbour is checked, so each check sees the earlier captures.
			if(CanPlaceBuildingForCurrent(hex, 1, 0, false) == NoPlacingReason.NONE) {
				yield return p;
				count += 1;
				if(count == 2) {
					break;
				}
			}
		}
	}

	/// <summary>
	/// Both come straight from the WorldContainer, so they change whenever players are added or
	/// removed there.
	/// </summary>
	public PlayerModel currentPlayer { get { return world.currentPlayer; } }
	public PlayerModel otherPlayer { get { return world.nonCurrentPlayer; } }

	public PlayerModel GetPlayer(string playerId) {
		return world.GetPlayer(playerId);
	}

	public HexModel GetSettlementHex() {
		if(!currentPlayer.HasSettlement()) {
			return null;
		}
		return GetHex(currentPlayer.settlementX, currentPlayer.settlementY);
	}

	public HexModel GetDistrictHex(int district) {
		foreach(HexModel hex in world.GetAllHexes()) {
			if(hex.playerHex != null && hex.playerHex.district == district && hex.playerHex.building == 0) {
				return hex;
			}
		}
		return null;
	}

	/// <summary>
	/// Empty names and unchanged names are ignored. The new name is applied and an upload requested
	/// only after the server accepts it; a rejection leaves everything unchanged.
	/// </summary>
	public void SetCurrentUsernameAndSendToServer(string username) {
		// only update the username if they actually changed it
		if(username.Length > 0 && username != currentPlayer.name) {
			PlayerResource.ValidateUsername(MainManager.instance, username, () => {
				_SetCurrentUsername(username);
				sendToServerASAP = true;
			}, err => {
			});
		}
	}

	public void _SetCurrentUsername(string username) {
		Run(() => world.SetCurrentUsername(username));
		usernameSubject.OnNext(username);
	}

	public void AddPlayerAndShow(PlayerModel player) {
		Run(() => world.AddPlayerAndShow(player));
	}

	public void RemovePlayer(PlayerModel player) {
		Run(() => world.RemovePlayer(player));
	}
	public void RemoveNonCurrentPlayers() {
		Run(() => world.RemoveNonCurrentPlayers());
	}

	public void HideEmpire(PlayerModel player) {
		Run(() => world.HideEmpire(player));
	}

	public void HideAllEmpires() {
		Run(() => world.HideAllEmpires());
	}

	public void ShowOnlyCurrentEmpire() {
		Run(() => world.ShowOnlyCurrentEmpire());
	}

	public void ShowOnlyCurrentAndOtherEmpire(PlayerModel player) {
		Run(() => world.ShowOnlyCurrentAndOtherEmpire(player));
	}

	public void AddPremiumToCurrentPlayer(int added) {
		Run(() => world.AddPremiumToCurrentPlayer(added));
	}

	public bool ConsumePremiumOfCurrentPlayer(int quantity) {
		bool success = false;
		// Run invokes the action synchronously, so success is assigned before it is returned, and
		// the premium change is dispatched along the way.
		Run(() => success = world.ConsumePremiumOfCurrentPlayer(quantity));
		return success;
	}

	public void UnlockRunning() {
		currentPlayer.flags.canRun = true;
		if(onRunningUnlocked != null) {
			onRunningUnlocked();
		}
	}

	public System.TimeSpan GetRunCooldown() {
		return world.TimeUntilRunIsPossible();
	}

	public bool CanCurrentPlayerRun() {
		return world.CanCurrentPlayerRun();
	}

	public void CancelRunCooldown() {
		Run(() => world.CancelRunCooldown());
	}

	public int CancelRunCooldownWithPremiumCost() {
		return world.CancelRunCooldownWithPremiumCost();
	}

	public bool CanCancelRunCooldownPremium() {
		return world.CanCancelRunCooldownWithPremium();
	}

	public void CancelRunCooldownWithPremium() {
		Run(() => world.CancelRunCooldownWithPremium());
	}

	public void ActivateTesterMode () {
		currentPlayer.tester = true;
	}

	public void DeactivateTesterMode() {
		currentPlayer.tester = false;
	}

	public bool CanBuyHeartWithPremium() {
		return world.CanBuyHeartWithPremium();
	}

	public void BuyHeartWithPremium() {
		Run(() => world.BuyHeartWithPremium());
	}

	public void ConsumeHeart() {
		Run(() => world.ConsumeHeart());
	}

	public void ConsumeAllHeart() {
		Run(() => world.ConsumeAllHeart());
	}

	public void AddHeart() {
		Run(() => world.AddHeart());
	}

	/// <summary>
	/// Buying the first structure of a rank first places that district's main building (district =
	/// rank + 1, building 0). With switchToPlace the purchase waits for the placing UI's confirm;
	/// otherwise it happens at once. Later structures are bought directly and can raise onMainBump
	/// with the rank.
	/// </summary>
	public bool BuyStructure(int rank, bool switchToPlace, bool bump) {
		if(economy.GetStructure(rank).structureCount == 0 && economy.GetStructure(rank).canBuy.Value) { // it's the first structure, needs to be placed...
			int district = rank + 1;
			int building = 0;

			bool success = PlaceBuildingAutomatically(district, building);
			if(success) {
				if (switchToPlace) {
					_SwitchToPlace (rank, building, () => {
						this.economy.BuyStructure (rank, false);
					});
				} else {
					return economy.BuyStructure (rank, false);
				}
			}
			else {
				SignalOutOfSpace();
			}
		}
		else {
			bool success = economy.BuyStructure(rank, false);
			if(bump && success && onMainBump != null) {
				onMainBump(rank);
			}
			return success;
		}
		return false;
	}

	/// <summary>
	/// Places building 1 of district rank + 1 for the manager. As with structures, the economy
	/// purchase happens right away or only when the placing UI is confirmed.
	/// </summary>
	public bool BuyManager(int rank, bool switchToPlace) {
		if(economy.CanBuyManager(rank)) {
			// structure count should always be >0
			{
				int district = rank + 1;
				int building = 1;

				bool success = PlaceBuildingAutomatically(district, building);
				if(success) {
					if(switchToPlace) {
						_SwitchToPlace (rank, building, () => {
							this.economy.BuyManager (rank);
						});
					}
					else {
						return economy.BuyManager (rank);
					}
				}
				else {
					SignalOutOfSpace();
				}
			}
		}
		return false;
	}

	public bool BuyUpgrade(UpgradeInfo upgrade, bool switchToPlace) {
		if(economy.CanBuyUpgrade(upgrade)) {
			int building;
			// The cost type selects which building of the district represents the upgrade: science
			// 4, premium 3, any other currency 2. GetEraUnlocks uses the same indices for the
			// sprites.
			switch(upgrade.costType) {
			case CurrencyType.SCIENCE:
				building = 4;
				break;
			case CurrencyType.PREMIUM:
				building = 3;
				break;
			default:
				building = 2;
				break;
			}

			int district = upgrade.rank + 1;

			bool success = PlaceBuildingAutomatically(district, building);
			if(success) {
				if(switchToPlace) {
					_SwitchToPlace (upgrade.rank, building, () => {
						this.economy.BuyUpgrade (upgrade);
					});
					return true;
				}
				else {
					return economy.BuyUpgrade(upgrade);
				}
			}
			else {
				SignalOutOfSpace();
			}
		}
		return false;
	}

	/// <summary>
	/// The building is already placed when this opens. Confirming returns to normal mode, selects
	/// the new building's hex and only then runs the economy purchase. Cancelling removes the
	/// placed building, so nothing is bought.
	/// </summary>
	private void _SwitchToPlace(int rank, int building, System.Action economyAction) {
		int district = rank + 1;

		uiManager.SwitchToPlaceBuilding(
			new PlaceBuildingDescriptor {
				district = district,
				building = building,
				canConfirmRightAway = true,
				canCancel = true,
				isMove = false,
				showTopIndication = true,
				onFinish = () => {
					uiManager.SwitchMode<NormalRootController>();
					stateManager.uiState.SelectHexWithBuilding(district, building);
					economyAction();
				},
				onCancel = () => {
					uiManager.SwitchMode<NormalRootController>();
					Run(() => world.RemoveBuilding(district, building));
				}
			}
		);
	}

	/// <summary>
	/// The science value is read before economy.Prestige runs, and that earlier value is handed to
	/// the world when it turns non-main district buildings into ruins.
	/// </summary>
	public void Prestige() {
		if(economy.CanPrestige()) {
			BigInteger science = economy.extraAngels.Value;
			economy.Prestige();
			Run(() => world.TurnNonMainDistrictBuildingToRuins(science));
		}
	}

	private void SignalOutOfSpace() {
		uiManager.foregroundPopup.ShowGenericPopup(GenericPopupModel.Base, "out of space", "My liege! You've run out of hexes to build on, capture some more to build this new building.", "ok", null, true);
	}

	/// <summary>
	/// By default it describes the era after the current one.
	/// </summary>
	public List<EraUnlockViewModel> GetEraUnlocks(System.Action HandleScienceHelp) {
		return this.GetEraUnlocks (HandleScienceHelp, this.economy.GetEraRank () + 1);
	}

	/// <summary>
	/// Builds the reward list shown for an era. The first entry is the science amount, taken from
	/// scienceWon when given and otherwise from the current extra angels. A castle entry is added
	/// when the era equals the design's castle era. When the economy is not in its final era and
	/// the rank indexes a structure, six entries are added for that structure's worker, main
	/// building, manager and three upgrades.
	/// </summary>
	public List<EraUnlockViewModel> GetEraUnlocks(System.Action HandleScienceHelp, int eraRank, BigInteger scienceWon = null) {
		List<EraUnlockViewModel> eraUnlocks = new List<EraUnlockViewModel> ();
		ArtDesign art = GameDesign.design.artDesign;

		eraUnlocks.Add (new EraUnlockViewModel () {
			text = "+" + (scienceWon != null ? scienceWon.ToPrettyString() : this.economy.extraAngels.Value.ToPrettyString().ToUpper()),
			sprite = PrefabStore.store.largeScienceIcon,
			onClickHelpButton = HandleScienceHelp
		});

		if (eraRank == GameDesign.design.economy.castleEra) {
			eraUnlocks.Add (new EraUnlockViewModel () {
				text = "Castle capturing",
				sprite = GameDesign.design.artDesign.castles[0],
				onClickHelpButton = null
			});
		}

		if (!this.economy.IsFinalEra () && eraRank < this.economy.economyInfo.structures.Length) {
			StructureInfo structure = this.economy.economyInfo.structures [eraRank];

			// Worker + workers speed upgrade
			eraUnlocks.Add (new EraUnlockViewModel () {
				text = structure.workerName,
				sprite = art.GetWorkerSprite(eraRank, eraRank),
				onClickHelpButton = null
			});
			// Bank + manager + income upgrade
			eraUnlocks.Add (new EraUnlockViewModel () {
				text = structure.name,
				sprite = art.GetSprite(eraRank + 1, 0),
				onClickHelpButton = null
			});
			eraUnlocks.Add (new EraUnlockViewModel () {
				text = structure.managerName,
				sprite = art.GetSprite(eraRank + 1, 1),
				onClickHelpButton = null
			});
			eraUnlocks.Add (new EraUnlockViewModel () {
				text = structure.coinUpgradeName,
				sprite = art.GetSprite(eraRank + 1, 2),
				onClickHelpButton = null
			});
			// Library + science upgrade
			eraUnlocks.Add (new EraUnlockViewModel () {
				text = structure.scienceUpgradeName,
				sprite = art.GetSprite(eraRank + 1, 4),
				onClickHelpButton = null
			});
			// Market + gem upgrade
			eraUnlocks.Add (new EraUnlockViewModel () {
				text = structure.gemUpgradeName,
				sprite = art.GetSprite(eraRank + 1, 3),
				onClickHelpButton = null
			});
		}

		return eraUnlocks;
	}

	public void ClaimCastle(int x, int y) {
		Debug.LogError ("To implement");
	}

	public void LoseCastle(int x, int y) {
		Debug.LogError ("To implement");
	}

	/// <summary>
	/// A castle is dismissed only if it is no longer owned under the current player's name. It is
	/// removed from both the plain and the reactive castle lists.
	/// </summary>
	public void DismissLostCastle(CastleModel castle) {
		CastleModel c = currentPlayer.castles.Find (e => e.id == castle.id);
		if (c != null && c.ownerName != currentPlayer.name) {
			currentPlayer.castles.Remove (c);
			currentPlayer.reactCastles.Remove (c);
		}
	}

	public float SuccessChanceWithoutSpeed(PlayerModel targetPlayer, int x, int y) {
		return world.SuccessChanceWithoutSpeed(targetPlayer, x, y);
	}

	public BattleResult Battle(int runSeed, PlayerModel targetPlayer, int x, int y, float averageSpeed) {
		return world.Battle(runSeed, targetPlayer, x, y, averageSpeed);
	}

	// Called when a run is done.
	// Expects a cleared world.
	public RunSummaryModel ProcessHexRun(int runSeed, PlayerModel player, PlayerModel targetPlayer, List<RunHexModel> hexPath, List<RunPointModel> path, List<int> splits, float maxSpeed, int duration, bool cheat, bool admittedCheat) {
		return world.ProcessHexRun(runSeed, player, targetPlayer, hexPath, path, splits, maxSpeed, duration, cheat, admittedCheat);
	}

	public void ApplyRunEffects(PlayerModel player, PlayerModel targetPlayer, RunSummaryModel run, bool signal, bool castlesCapturable) {
		Run (() => world.ApplyRunEffects (player, targetPlayer, run, signal, castlesCapturable));
	}

	public void AddCrates() {
		Run(() => world.AddCrates());
	}

	public void RemoveCrates() {
		Run(() => world.RemoveCrates());
	}

	public HexModel FindClosestHex(float fromLat, float fromLon, TerrainType type) {
		return FindClosestHex (fromLat, fromLon, h => h.terrainType == type);
	}

	public HexModel FindClosestHexWithCastle(float fromLat, float fromLon) {
		return FindClosestHex (fromLat, fromLon, h => h.castle != null);
	}

	/// <summary>
	/// Converts the location to grid x and y and returns the matching hex with the smallest
	/// Manhattan distance. The first hex found wins a tie, and null is returned when nothing
	/// matches.
	/// </summary>
	public HexModel FindClosestHex(float fromLat, float fromLon, System.Predicate<HexModel> hexPredicate) {
		int startX, startY;
		HexGridMath.LatLonToXY(fromLat, fromLon, out startX, out startY);

		float minDistance = 100000;
		HexModel closestHex = null;
		foreach(HexModel hex in world.GetAllHexes()) {
			if(hexPredicate.Invoke(hex)) {
				float d = Mathf.Abs(startX - hex.x) + Mathf.Abs(startY - hex.y);
				if(d < minDistance) {
					closestHex = hex;
					minDistance = d;
				}
			}
		}
		return closestHex;
	}


	/// <summary>
	/// Subscribed in the constructor to every world event. Only events tagged "ACHIEVEMENT" that
	/// resolve to an achievement produce a UI notification and onAchievementCompleted.
	/// </summary>
	public void HandleAchievement(WorldEvent e) {
		if (e.tag == "ACHIEVEMENT") {

            var achievement = GetAchievement(e.eventId);
            if (achievement == null) {
                return;
            }

            stateManager.uiState.AddAchievementNotification(new AchievementNotificationModel(achievement));


            if (onAchievementCompleted != null) {
				this.onAchievementCompleted(achievement);
			}
		}
	}

	public AchievementModel GetAchievement(string id) {
		return null;
	}

	/// <summary>
	/// Occurred achievements are listed before tracked ones. Ids that do not resolve are dropped
	/// after conversion.
	/// </summary>
	public List<AchievementModel> GetAchievements() {
		var res = new List<AchievementModel>();
		
		var occured = events.GetOccuredByTag("ACHIEVEMENT", 0).ConvertAll(a => GetAchievement(a.eventId));
		var tracked = events.GetTrackedByTag("ACHIEVEMENT").ConvertAll(a => GetAchievement(a.eventId));
		
		res.AddRange(occured);
		res.AddRange(tracked);
		
		res.RemoveAll(a => a == null);

		return res;
	}
	
	public void TrackAchievement(string achievementId) {
		currentPlayer.flags.goalsUnlocked = true;
	}
	
	public void ClaimAchievementReward(AchievementModel achievement) {
		ClaimAchievementReward(achievement.worldEvent.eventId);
	}
	
	public void ClaimAchievementReward(string achievementId) {
		// Already claimed
		if (currentPlayer.flags.claimedAchievements.Contains(achievementId)) {
			return;
		}
		
		// Not yet achieved (just paranoia)
		if (!events.HasOccured(achievementId)) {
			return;
		}

		var achievement = GetAchievement(achievementId);
		if (achievement == null) {
			return;
		}
	}

	private void HandleLogicChanges(List<StateChange> changes) {
		HandleStateChanges(changes);
	}
	
	private void HandleLogicChange(StateChange change) {
		HandleStateChange(change);
	}

	public delegate void ChangeHandler(List<StateChange> changes);
	/// <summary>
	/// Wraps one WorldContainer action. The change list is cleared first so only this action's
	/// changes are collected. The optional handler sees them before the event state's _AfterAction,
	/// and listener events are raised last.
	/// </summary>
	private void Run(System.Action action, ChangeHandler changesHandler = null) {
		world.ClearChanges();
		events._BeforeAction();
		action();
		var changes = world.GetChanges();
		if(changesHandler != null) {
			changesHandler(changes);
		}
		events._AfterAction(changes);
		HandleStateChanges(changes);
	}

	private void HandleStateChanges(List<StateChange> changes) {
		foreach(StateChange change in changes) {
			HandleStateChange(change);
		}
	}

	/// <summary>
	/// Changes already marked handled are skipped. A castle count change recounts from the world
	/// instead of trusting a delta, and a premium change also pushes the new total to
	/// premiumSubject.
	/// </summary>
	private void HandleStateChange(StateChange change) {
		if(!change.handled) {
			switch(change.type) {
			case StateChangeType.PREMIUM_CHANGE:
				if(onPremiumChange != null) {
					onPremiumChange();
				}
				this.premiumSubject.OnNext (this.currentPlayer.premium);
				break;
			case StateChangeType.BUILDING_PLACE:
				HexModel target = (change as HexChange).hex;
				if(onPlaceBuilding != null) {
					onPlaceBuilding(target);
				}
				break;
			case StateChangeType.BUILDING_REMOVE:
				if(onRemoveBuilding != null) {
					onRemoveBuilding((change as HexChange).hex);
				}
				break;
			case StateChangeType.CONTROL_POINTS_CHANGE:
				if(onCPChange != null) {
					onCPChange((change as HexChange).hex, (change as ControlPointChange).ownershipChange);
				}
				break;
			case StateChangeType.HEX_RESET:
				if(onHexReset != null) {
					onHexReset((change as HexReset).resetHexes);
				}
				break;
			case StateChangeType.CAN_RUN_AGAIN:
				stateManager.runState._CanRunAgain();
				break;
			case StateChangeType.CASTLE_COUNT_CHANGE:
				economy.ChangeCastleCount (this.world.CurrentPlayerCastleCount());
				break;
			case StateChangeType.HEART_CHANGE:
				if (this.onHeartChange != null) {
					this.onHeartChange ();
				}
				break;
			}
		}
	}


	// ====================== Purchases

	public void PurchaseSuccess(IAPModel model) {
		// The reward is executed with this state as its target, then the purchase id is recorded,
		// creating the list on first use. The popup is hidden before listeners are told.
		model.reward.Execute(this);
		if(currentPlayer.iaps == null) {
			currentPlayer.iaps = new List<string>();
		}
		currentPlayer.iaps.Add(model.id);
		uiManager.foregroundPopup.HidePopup();
		if(onPurchaseSuccess != null) {
			onPurchaseSuccess(model);
		}
	}

	public void PurchaseFailure(string error) {
		uiManager.foregroundPopup.HidePopup();
		if(onPurchaseFailure != null) {
			onPurchaseFailure(error);
		}
	}

	/// <summary>
	/// The explicit PremiumOwner members read and spend the current player's premium; spending goes
	/// through Run, so listeners are notified.
	/// </summary>
	int PremiumOwner.GetPremium() {
		return currentPlayer.premium;
	}

	bool PremiumOwner.ConsumePremium(int premium) {
		return ConsumePremiumOfCurrentPlayer(premium);
	}

}
