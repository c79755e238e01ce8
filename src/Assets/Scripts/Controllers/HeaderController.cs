/*
 * Drives the top-of-screen header. It builds the main header and a castle-inspector header from
 * prefabs under the given parent, then gives the header view its data through the reactive streams
 * of HeaderViewDelegate. Game-state events for premium, hearts, runs, hex selection, purchases and
 * player reset are pushed into subjects and reactive properties, and the getter methods return
 * those to the view. Coin values come from two sources merged into one stream: economy updates
 * tagged ANIMATE, and resyncs tagged SET. Update has to be called repeatedly for the starter-pack
 * and heart cooldown streams to emit.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;

public class HeaderController : RAEObject, HeaderViewDelegate
{
	public const int HEADER_HEIGHT = 90;

	/// <summary>
	/// Built in the constructor by merging the economy coin stream with coinSetObservable, so Reset
	/// and UpdateCoinRank can push a SET value without going through the economy.
	/// </summary>
	private IObservable<Tuple<BigInteger, ResourceChangeType>> coinObservable;
	private HeaderView view;
	private CastleHeaderView castleHeaderView;
	private BoolReactiveProperty coinEnabled = new BoolReactiveProperty();
	private BoolReactiveProperty premiumEnabled = new BoolReactiveProperty();
	private Subject<Tuple<BigInteger, ResourceChangeType>> coinSetObservable = new Subject<Tuple<BigInteger, ResourceChangeType>>();
	/// <summary>
	/// Starts at 100000000, and nothing in this class changes it.
	/// </summary>
	private IntReactiveProperty coinLimitObservable = new IntReactiveProperty(100000000);
	private ReactiveProperty<Tuple<int, ResourceChangeType>> premiumObservable = new ReactiveProperty<Tuple<int,ResourceChangeType>>();
	/// <summary>
	/// These are plain subjects, which do not replay, so a subscriber sees nothing until the next
	/// OnNext.
	/// </summary>
	private Subject<int> heartSubject;
	private Subject<long> heartCooldown;
	private ReactiveProperty<int> runCountObservable = new ReactiveProperty<int>(0);
	private Subject<long> starterPackCooldown;
	private Subject<bool> hasStarterPack;
	/// <summary>
	/// Set by Reset to 24 * 60 * 60 = 86400 after the player's creationDate. Update compares it
	/// against `seconds`.
	/// </summary>
	private long starterPackEndAt;
	private Subject<Point> unlockObservable;

	public HeaderController(GameObject parent)
	{
		// Reads the premium amount when the event fires and tags it ANIMATE, while Reset tags the
		// same value SET.
		stateManager.worldState.onPremiumChange += () => {
			premiumObservable.Value = Tuple.Create(currentPlayer.premium, ResourceChangeType.ANIMATE);
		};

		coinObservable = stateManager.worldState.economy.reactCoin.Select((c) => new Tuple<BigInteger, ResourceChangeType>(c, ResourceChangeType.ANIMATE));
		coinObservable = coinObservable.Merge(coinSetObservable);

		// The subjects are created before view.Setup(this), so any getter the view calls during
		// Setup returns a live stream rather than null.
		heartSubject = new Subject<int>();
		heartCooldown = new Subject<long>();
		starterPackCooldown = new Subject<long>();
		hasStarterPack = new Subject<bool>();
		unlockObservable = new Subject<Point>();

		var go = GameObject.Instantiate(store.header);
		go.transform.SetParent(parent.transform, false);
		view = go.GetComponent<HeaderView>();
		view.Initialize();
		view.Setup(this);

		go = GameObject.Instantiate(store.inspectCastleHeader);
		go.transform.SetParent(parent.transform, false);
		castleHeaderView = go.GetComponent<CastleHeaderView>();
		castleHeaderView.Initialize();
		castleHeaderView.onCloseButton += HandleCloseCastleInspector;
		castleHeaderView.Hide();

		// Reset pushes the first values; it does nothing if there is no current player yet.
		Reset();
		Show();

		stateManager.onResetPlayer += Reset;
		stateManager.uiState.onHexSelect += HandleHexSelect;
		stateManager.uiState.onHexDeselect += HandleHexDeselect;
		stateManager.worldState.onHeartChange += HandleHeartChange;
		stateManager.runState.onRunSubmit += HandleRunSubmit;
		stateManager.runState.onShowHeader += HandleShowHeaderDuringSubmit;
		stateManager.worldState.onCollectScience += HandleCollectScience;
		// The lambdas capture this flag, and it stays false until after the loop. A level
		// delivered synchronously during Subscribe is therefore not forwarded as an unlock, but
		// later changes are.
		bool showUnlock = false;
		foreach(Structure structure in stateManager.worldState.economy.GetStructures()){
			// Copied into a local so that each closure keeps the rank of its own structure.
			int rank = structure.rank;
			// DistinctUntilChanged drops repeated levels, so an unlock fires once for each new
			// level.
			structure.reactUnlockLevel.DistinctUntilChanged().Subscribe((int level) => {
				if(showUnlock){
					unlockObservable.OnNext(new Point(rank, level));
				}
			});
		}

		stateManager.worldState.economy.CanPrestigeObservable().Subscribe((bool canPrestige) => {
			if (canPrestige) {
				view.eraPulsator.StartPulsate();
			} else {
				view.eraPulsator.StopPulsate();
			}
		});

		stateManager.worldState.onPurchaseSuccess += HandlePurchaseSuccess;

		showUnlock = true;
		// Hearts are emitted again once everything is wired. The heart cooldown is seeded with 60
		// until Update sends the real remaining time.
		heartSubject.OnNext(currentPlayer.heart);
		heartCooldown.OnNext(60);
	}

	private PlayerModel player{
		get {
			return stateManager.worldState.currentPlayer;
		}
	}

	private void Reset()
	{
		// With no player, the view keeps whatever values it last received.
		if(currentPlayer == null) return;
		stateManager.worldState.usernameSubject.OnNext(currentPlayer.name);
		premiumObservable.Value = Tuple.Create(currentPlayer.premium, ResourceChangeType.SET);
		coinSetObservable.OnNext(new Tuple<BigInteger, ResourceChangeType>(stateManager.worldState.economy.GetCoin(), ResourceChangeType.SET));

		heartSubject.OnNext(currentPlayer.heart);
		hasStarterPack.OnNext(currentPlayer.HasBoughtStarterPack());
		runCountObservable.Value = currentPlayer.runCount;
		starterPackEndAt = currentPlayer.creationDate + 24 * 60 * 60;
		coinEnabled.Value = true;
	}

	public void Update()
	{
		// The result goes negative after the deadline. ShowGemCooldown then reports false, because
		// it requires cooldown > 0.
		starterPackCooldown.OnNext(starterPackEndAt - seconds);
		if(currentPlayer != null) heartCooldown.OnNext(currentPlayer.RemainingHeartCooldown());
	}

	public void Show()
	{
		view.Show();
	}

	public void Hide()
	{
		view.Hide();
	}

	public bool IsVisible()
	{
		return view.IsVisible();
	}

	public void UpdateCoinRank()
	{
		coinSetObservable.OnNext(new Tuple<BigInteger, ResourceChangeType>(stateManager.worldState.economy.GetCoin(), ResourceChangeType.SET));
	}

	/// <summary>
	/// Only hexes with a castle swap to the inspector header. Selecting any other hex leaves the
	/// header unchanged.
	/// </summary>
	void HandleHexSelect(HexModel hex){
		if(hex.castle != null){
			view.Hide();
			castleHeaderView.Show();
			castleHeaderView.SetCastle(hex.castle);
		}
	}

	void HandleHexDeselect(HexModel hex){
		if(hex.castle != null){
			view.Show();
			castleHeaderView.Hide();
		}
	}

	void HandleHeartChange()
	{
		heartSubject.OnNext(currentPlayer.heart);
	}

	void HandleShowHeaderDuringSubmit(){
		view.Show();
	}
	void HandleRunSubmit(RunSummaryModel run)
	{
		runCountObservable.Value = currentPlayer.runCount;
	}

	void HandleCollectScience(HexModel hex){
		MainManager.instance.StartCoroutine(HarvestAnimation(store.scienceHarvest, hex));
	}

	/// <summary>
	/// Moves a harvest prefab over 50 frames from the hex's screen position to 40 units left of the
	/// science count. x eases linearly, y eases cubic-out, and the scale shrinks from 1. The last
	/// frame uses t = 49/50 = 0.98, so the scale is 1 - 0.8*0.98 = 0.216 and the object stops just
	/// short of the end before it is destroyed.
	/// </summary>
	IEnumerator HarvestAnimation(GameObject harvestGO, HexModel hex){
		float lat;
		float lon;
		HexGridMath.XYToLatLon(hex.x, hex.y, out lat, out lon);
		// The vector is built with longitude as x and latitude as y.
		Vector2 pos = uiManager.ScreenCoordForLatLon(new Vector2(lon, lat));
		GameObject go = GameObject.Instantiate(harvestGO);
		go.transform.SetParent(uiManager.uiGO.transform, false);
		go.transform.position = pos;
		Vector2 start = pos;
		Vector2 end = (Vector2) view.scienceIndicator.countText.transform.position + 40 * Vector2.left;
		EasingFunction xFunc = Easing.Linear;
		EasingFunction yFunc = Easing.Cubic.Out;
		EasingFunction scaleFunc = (float t) => {
			return 1 - 0.8f * t;
		};
		for(int i=0; i<50; i++){
			float t = i / 50.0f;
			float x = start.x + xFunc(t) * (end.x - start.x);
			float y = start.y + yFunc(t) * (end.y - start.y);
			go.transform.position = new Vector3(x, y);
			go.transform.localScale = scaleFunc(t) * Vector3.one;
			yield return null;
		}
		GameObject.Destroy(go);
	}

	/// <summary>
	/// Science is shown once prestige is possible or the era rank is at least 1. CombineLatest
	/// emits only after both sources have produced a value.
	/// </summary>
	IObservable<bool> HeaderViewDelegate.ShowScienceObservable()
	{
		IObservable<bool> a = stateManager.worldState.economy.CanPrestigeObservable();
		IObservable<bool> b = stateManager.worldState.economy.era.Select((e) => e.rank >= 1);
		return a.CombineLatest(b, (v1, v2) => v1 || v2);
	}
	IObservable<bool> HeaderViewDelegate.ShowGemObservable()
	{
		return runCountObservable.Select((count) => count >= 1);
	}
	IObservable<bool> HeaderViewDelegate.ShowHeartObservable()
	{
		// Hearts appear only from the second run on, and only while the heart count is below the
		// design maximum. This needs both runCountObservable and heartSubject to have emitted.
		return runCountObservable.CombineLatest(heartSubject,
			(runCount, heartCount) => runCount >= 2 && heartCount < GameDesign.design.maxHeart);
	}
	IObservable<bool> HeaderViewDelegate.ShowCastleObservable()
	{
		var eraObservable = stateManager.worldState.economy.era;
		var castleObservable = stateManager.worldState.economy.reactCastleCount;
		// Each emission of era or castle count recomputes the condition. The second part reads
		// currentPlayer directly rather than the emitted count.
		return eraObservable.CombineLatest(castleObservable, (era, count) => era.rank >= GameDesign.design.economy.castleEra && currentPlayer.GetCastleLostAndOwnedCount() > 0);
	}
	IObservable<bool> HeaderViewDelegate.ShowPlayerInfo()
	{
		return runCountObservable.Select((count) => count >= 1);
	}

	void HandlePurchaseSuccess(IAPModel iAP){
		// Buying the starter product marks the pack as owned, which makes ShowGemCooldown false.
		if(iAP.id == IAPManager.productIdStarter){
			hasStarterPack.OnNext(true);
		}
	}

	void HeaderViewDelegate.HandleClickSettings()
	{
		uiManager.ToggleSettings();
	}

	void HeaderViewDelegate.HandleClickCoin()
	{
	}

	void HeaderViewDelegate.HandleClickRuns()
	{
		uiManager.SwitchMode<RunHistoryRootController>();
	}

	void HeaderViewDelegate.HandleClickScience()
	{
		uiManager.popup.ShowPopup(store.sciencePopup, null, true);
	}

	void HeaderViewDelegate.HandleClickShop()
	{
		PremiumShopPopupController.ShowPremiumShop("header-UI", false, null);
	}

	void HeaderViewDelegate.HandleClickCastle()
	{
		// Selects the player's first castle if there is one. Otherwise it selects the nearest
		// castle hex to the current view position, and selects nothing if none is found.
		if(currentPlayer.castles.Count > 0){
			CastleModel castle = currentPlayer.castles[0];
			stateManager.uiState.SelectHex(castle.x, castle.y);
		}else{
			Vector2 pos = uiManager.GetCurrentLatLon();
			HexModel hex = stateManager.worldState.FindClosestHexWithCastle(pos.y, pos.x);
			if(hex != null) stateManager.uiState.SelectHex(hex.x, hex.y);
		}
	}

	void HeaderViewDelegate.HandleClickHeart()
	{
		// With zero hearts the buy popup opens; with any hearts left, the explanation popup opens.
		if(currentPlayer.heart == 0){
			uiManager.popup.ShowPopup(store.buyHeartPopup, null, true);
		}else{
			uiManager.popup.ShowPopup(store.heartExplanationPopup, null, true);
		}
	}

	void HandleCloseCastleInspector()
	{
		stateManager.uiState.DeselectHex();
	}

	void HeaderViewDelegate.HandleClickEra()
	{
		uiManager.popup.ShowPopup(store.eraPopup, null, true);
	}

	public bool IsAdvisorVisible()
	{
		return uiManager.IsAdvisorVisible();
	}

	public IObservable<string> EraObservable()
	{
		return stateManager.worldState.economy.era.Select((era) => {
			return era.name;
		});
	}

	public IObservable<string> UsernameObservable()
	{
		return stateManager.worldState.usernameSubject;
	}

	public IObservable<bool> CoinEnabled()
	{
		return coinEnabled;
	}

	public IObservable<bool> PremiumEnabled()
	{
		return premiumEnabled;
	}

	public IObservable<int> CoinLimitObservable()
	{
		return coinLimitObservable;
	}
	public IObservable<Tuple<BigInteger, ResourceChangeType>> CoinObservable()
	{
		return coinObservable;
	}

	public IObservable<Tuple<int, ResourceChangeType>> PremiumObservable()
	{
		return premiumObservable;
	}

	public IObservable<BigInteger> CoinPerLoopObservable()
	{
		return stateManager.worldState.economy.profitPerHex;
	}

	public IObservable<bool> Connectivity()
	{
		return ConnectivityTester.connectivity;
	}

	public IObservable<int> CastleCountObservable()
	{
		return stateManager.worldState.economy.reactCastleCount;
	}

	public IObservable<BigInteger> ScienceObservable()
	{
		return stateManager.worldState.economy.reactAngels;
	}

	public IObservable<int> HeartObservable()
	{
		return heartSubject;
	}

	public IObservable<long> TimeUntilHeartObservable()
	{
		return heartCooldown;
	}

	public IObservable<Point> GetUnlockObservable()
	{
		return unlockObservable;
	}

	public IObservable<long> TimeUntilGemObservable()
	{
		return starterPackCooldown;
	}

	public IObservable<bool> ShowGemCooldown()
	{
		// Combines the per-Update cooldown with ownership: true only while time remains and the
		// pack has not been bought. Nothing is emitted until Reset has sent hasStarterPack and
		// Update has sent a cooldown.
		return starterPackCooldown.CombineLatest(hasStarterPack, (cooldown, has) => cooldown > 0 && !has);
	}

	public IObservable<float> EraProgressObservable()
	{
		return stateManager.worldState.economy.EraProgressObservable();
	}
}
