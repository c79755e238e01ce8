using RAE;
using PRISAREN.API;
using RAE.WorldGeneration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



public class WorldIO : RAEObject {
    // WARNING THIS IS BAD, it should be on train mode only so that religions
    // carry over from run-to-run.  It should be reworked in ways associated
    // with #332-103393456
    public static AllPlayerModel masterLoginSave;


    WorldContainer world;


    // Ensures we're not downloading the same hexes twice
    HashSet<string> loadingTiles;
    HashSet<string> loadingHexTiles;


    // Generates worlds
    IGenerator generator;


    int hexMeshLoadingPopupId = -1;
    // after the loading popup is closed we ignore requests until it's too
    // late since the user won't see them.
    float ignoreHexMeshRequestUntil;




    // This god object also handles syncing data to the server.
    Syncer syncer;

    // this geo info can be used to output a loading bar
    public static int hexMeshRequestCount;
    public static int hexMeshCompletedCount;
    float hexMeshLastRequestTime;
    public static float hexMeshLastCompleteOrRequestTime;

    // bumped when pending tile loads should be discarded
    public int hexMeshRequestVersion;

    public WorldIO(WorldContainer world) {
        this.world = world;
        loadingTiles = new HashSet<string>();
        loadingHexTiles = new HashSet<string>();
        generator = new Generator4(Consts.Map.HEX_TILE_SIZE);
        syncer = new Syncer(stateManager);
    }

    // App signals when a new hex has been discovered.. and when a new hex
    // regenerates its mesh.  There is also a chance that this signal is re-sent
    // with the same hex but with a mesh, so update anything that relies
    // on hex signals only once.
    public event Action<HexModel> onHex;



    public AllPlayerModel LoadFromCache() {
        if (mainManager.useMasterLogin) {
            // This returns whatever the static currently holds, which may be null.
            return masterLoginSave;
        } else {
            return _LoadFromCache();
        }
    }


    private AllPlayerModel _LoadFromCache() {
        LocalSave save = LocalSave.save;

        WorldHexesModel hexes = save.GetWorld();
        if (hexes != null) {
            Debug.Log("[WorldIO] Loading " + hexes.hexModels.Count + " hexes from the cache");
            world.LoadWorldHexes(hexes);
        }

        PlayerModel player = save.GetPlayer();
        Economy economy = save.GetEconomy();

        // A cache entry is used only if it holds an economy. Other missing parts are replaced by
        // empty lists or a new player. Cached hexes are loaded into the world even when null is
        // returned.
        if (economy != null) {
            return new AllPlayerModel() {
                player = player ?? PlayerModel.CreateNewPlayer(seconds, System.Guid.NewGuid().ToString()),
                runs = save.GetRuns() ?? new List<RunSummaryModel>(),
                externalRuns = save.GetExternalRuns() ?? new List<ExternalRunModel>(),
                empire = save.GetEmpire() ?? new List<PlayerHexModel>(),
                castles = new List<CastleModel>(),
                economy = economy,
                events = save.GetEvents() ?? new List<WorldEvent>()
            };
        } else if (player != null) {
            Debug.LogError("[WorldIO] Lost Economy.. (player created account at version=" +
                player.accountCreatedInMajor + "." + player.accountCreatedInMinor + ")");
        }

        return null;
    }

    public void SaveToCache(AllPlayerModel allPlayerModel) {
        LocalSave save = LocalSave.save;
        save.CachePlayer(allPlayerModel.player);
        save.CacheEvents(allPlayerModel.events);
        save.CacheEconomy(allPlayerModel.economy);
        save.CacheRuns(allPlayerModel.runs);
        save.CacheCastles(allPlayerModel.castles);
        save.CacheExternalRuns(allPlayerModel.externalRuns);
        save.CacheEmpire(allPlayerModel.empire);
        // The world hexes are saved as well, so LoadFromCache can restore them alongside the
        // player.
        save.CacheWorld(world.SaveWorldHexes());
    }


    public void FetchOrCreatePlayer(
        Action<AllPlayerModel> success,
        Action<string> failure,
        PremiumOwner premiumOwner
    ) {
        // if we're not logged in we need to create a fake player object, otherwise fetch it and things attached to it
        // from the server
        if (stateManager.IsLoggedIn()) {
            PlayerResource.Fetch(
                MainManager.instance,
                playerResource => {
                    // The fetches run one after another. The first error reports its message and
                    // stops the chain, and success runs only after castles arrive.
                    RunResource.Find(
                        MainManager.instance,
                        runs => {
                            CastleResource.FindAllForPlayer(
                                MainManager.instance,
                                castles => success(AllPlayerModel.Create(playerResource, runs, castles)),
                                err => failure(err.message)
                            );
                        },
                        err => failure(err.message)
                    );
                },
                err => failure(err.message)
            );
        } else {
            // When not logged in, a fresh player with a new GUID is created on every call, and the
            // run is flagged as a first open.
            var player = PlayerModel.CreateNewPlayer(seconds, System.Guid.NewGuid().ToString());
            MainManager.isFirstOpen = true;
            var allPlayerModel = new AllPlayerModel {
                player = player,
                empire = new List<PlayerHexModel>(),
                runs = new List<RunSummaryModel>(),
                economy = new Economy(seconds, GameDesign.design.economy, premiumOwner),
                events = new List<WorldEvent>()
            };

            success(allPlayerModel);
        }
    }

    public void SendToServerIfNeeded(bool sendToServerASAP) {
        syncer.Update(sendToServerASAP);
    }

    // This region that's requested in both x and y axis is currently aligned to hex tile borders
    public void GetHexInBounds(int minx, int maxx, int miny, int maxy, bool zoomedOut) {
        if (zoomedOut) {
            Debug.Log("[WorldIO] Temporarily removed fetching hexes when zoomed out");
            return;
        }

        // Work out which tiles need fetching:
        List<Point> tiles = AreaToHexTile(minx, maxx, miny, maxy);

        foreach (Point tile in tiles) {
            // During the ignore window after a cancel, only hexes already in the world are
            // signalled. No tile loads or mesh requests are made.
            if (Time.time < ignoreHexMeshRequestUntil) {
                // Each tile's inclusive range is clipped to the requested area. With a 16-wide
                // tile, tile 2 covers 32..47, and a request with minx = 40 signals 40..47.
                SignalHexes(
                    Mathf.Max(tile.x * Consts.Map.HEX_TILE_SIZE, minx),
                    Mathf.Min((tile.x + 1) * Consts.Map.HEX_TILE_SIZE - 1, maxx),
                    Mathf.Max(tile.y * Consts.Map.HEX_TILE_SIZE, miny),
                    Mathf.Min((tile.y + 1) * Consts.Map.HEX_TILE_SIZE - 1, maxy),
                    false
                );
            } else {
                TryLoadTile(tile.x, tile.y, () => {
                    SignalHexes(
                        Mathf.Max(tile.x * Consts.Map.HEX_TILE_SIZE, minx),
                        Mathf.Min((tile.x + 1) * Consts.Map.HEX_TILE_SIZE - 1, maxx),
                        Mathf.Max(tile.y * Consts.Map.HEX_TILE_SIZE, miny),
                        Mathf.Min((tile.y + 1) * Consts.Map.HEX_TILE_SIZE - 1, maxy),
                        true
                    );
                });
            }
        }
    }

    // Tries to load a hex tile from the server, otherwise generates it locally
    // Only calls the Action when the full tile area is present
    // manages loadingTIles so we know when nothing is loading
    private void TryLoadTile(int tileX, int tileY, System.Action done) {
        string key = tileX + ":" + tileY;
        // A repeat request for a tile that is still loading returns without calling its done. Only
        // the first request signals the hexes.
        if (loadingTiles.Contains(key)) {
            return;
        }

        // Load terrain/tile information from a regeneration chain that lives in C#
        if (!world.IsWorldHexTilePresent(tileX, tileY)) {
            Debug.Log("Generate tile " + key);
            loadingTiles.Add(key);
            var currentRequestVersion = this.hexMeshRequestVersion;
            GetTileRealWorldInfo(tileX, tileY, hexes => {
                loadingTiles.Remove(key);

                // The version is bumped when the loading popup is cancelled. Results from an older
                // request are dropped, and done is never called for them. loadingTiles is cleared
                // first so the tile can be requested again.
                if (currentRequestVersion != this.hexMeshRequestVersion) {
                    return;
                }

                // important to set the seed based on the tile so the same chunks are generated everytime
                UnityEngine.Random.InitState(tileX ^ tileY);
                generator.Generate(Consts.Map.HEX_TILE_SIZE, tileX, tileY, hexes);
                world.SetWorldHexesInHexTile(Consts.Map.HEX_TILE_SIZE, tileX, tileY, hexes);

                // The backend tile is loaded only after the generated hexes are stored, so done
                // runs once both layers are present.
                LoadBackendHexTile(tileX, tileY, done);
            }, () => {
                loadingTiles.Remove(key);
                done();
            });
        } else {
            LoadBackendHexTile(tileX, tileY, done);
        }
    }

    private void LoadBackendHexTile(int tileX, int tileY, System.Action done) {
        string key = tileX + ":" + tileY;
        if (loadingHexTiles.Contains(key)) {
            return;
        }

        if (world.IsHexTilePresent(tileX, tileY)) {
            done();
        } else {
            loadingHexTiles.Add(key);
            var minx = tileX * Consts.Map.HEX_TILE_SIZE;
            var maxx = (tileX + 1) * Consts.Map.HEX_TILE_SIZE - 1;
            var miny = tileY * Consts.Map.HEX_TILE_SIZE;
            var maxy = (tileY + 1) * Consts.Map.HEX_TILE_SIZE - 1;
            ThingOnHexResource.FindAllWithinBounds(
                minx, maxx, miny, maxy, MainManager.instance,
                list => {
                    var hexTile = new HexTileModel(tileX, tileY);

                    foreach (var x in list)
                    {
                        if (x.castle != null)
                        {
                            hexTile.castles.Add(
                                x.castle.ToCastleModel()
                            );
                        }
                        if (x.forest != null)
                        {
                            hexTile.forests.Add(
                                new Point(x.forest.x, x.forest.y)
                            );
                        }
                    }

                    world.SetHexTile(tileX, tileY, hexTile);
                    loadingHexTiles.Remove(key);
                    done();
                },
                err => {
                    Debug.LogError("[WorldIO] " + err);
                    // On error, no HexTileModel is stored, so IsHexTilePresent stays false and the
                    // next request retries. done still runs so the caller can signal what it has.
                    loadingHexTiles.Remove(key);
                    done();
                }
            );
        }
    }

    // generates hexes and HexTiles from chunks
    private void GetTileRealWorldInfo(int tileX, int tileY,
        Action<HexModel[,]> success, Action failure) {

        HexModel[,] hexes = new HexModel[Consts.Map.HEX_TILE_SIZE, Consts.Map.HEX_TILE_SIZE];
        int maxy = (tileY + 1) * Consts.Map.HEX_TILE_SIZE;
        int miny = tileY * Consts.Map.HEX_TILE_SIZE;
        int minx = tileX * Consts.Map.HEX_TILE_SIZE;
        int maxx = (tileX + 1) * Consts.Map.HEX_TILE_SIZE;

        // The arguments go in Y-then-X order to match the parameter list. Here maxx and maxy are
        // exclusive bounds, unlike the inclusive bounds in LoadBackendHexTile.
        GetOrCreateMeshesInArea(miny, maxy, minx, maxx, hexes, () => {
            success(hexes);
        }, failure);
    }

    void GetOrCreateMeshesInArea(
        int minY,
        int maxY,
        int minX,
        int maxX,
        HexModel[,] hexes,
        System.Action success,
        System.Action failure
    ) {
        if (!Consts.Map.USE_ROAD_WATER_MESHES) {
            for (int x = minX; x < maxX; x++) {
                for (int y = minY; y < maxY; y++) {
                    // The array is indexed [x, y] relative to the tile origin. In this mode every
                    // hex is plains and success runs synchronously.
                    hexes[x - minX, y - minY] = HexModel.CreateHex(x, y, TerrainType.Plains);
                }
            }

            success();
            return;
        }

        HexResource.Find(
            minX,
            maxX,
            minY,
            maxY,
            MainManager.instance,
            hexResources => {
                var doneCount = 0;
                // The tile is complete only after one call per hex in the area; with a 16-wide
                // tile that is 16 * 16 = 256 calls. Subtracting 1000000 afterwards keeps the count
                // far below the target, so late calls cannot fire success a second time.
                System.Action doneIncrement = () => {
                    doneCount++;
                    // full load!
                    if (doneCount == (maxX - minX) * (maxY - minY)) {
                        success();
                        // offset will effectively disable this set of loads so we don't double count
                        doneCount -= 1000000;
                    }
                };

                for (var x = minX; x < maxX; x++) {
                    for (var y = minY; y < maxY; y++) {
                        // A C# for-loop variable is shared by every closure made in the loop, so
                        // the callbacks need per-iteration copies to see the right hex.
                        var currentX = x;
                        var currentY = y;

                        var hexModel = HexModel.CreateHex(currentX, currentY, TerrainType.Plains);
                        hexes[currentX - minX, currentY - minY] = hexModel;

                        // generate what's needed
                        var hexMeshExists = hexResources.Find(
                            m => m.x == currentX && m.y == currentY
                        );

                        // doesn't exist -> late-generate it
                        if (hexMeshExists == null) {
                            IncrementHexMeshGenRequestCount();
                            MainManager.osmManager.GenerateHexMesh(
                                currentX,
                                currentY,
                                generatedHexResource => {
                                    IncrementHexMeshGenCompletedCount();
                                    hexModel.SetMeshesAndUpdate(generatedHexResource);
                                    doneIncrement();
                                },
                                () => {
                                    // failed to fetch, force failure as there's no fallback
                                    // effectivel disable all doneIncrement calls, and report the failure once
                                    if (doneCount < 0) return;
                                    doneCount -= 1000000;
                                    failure();
                                }
                            );
                        }
                        // exists -> waaay easier
                        else {
                            hexModel.SetMeshesAndUpdate(hexMeshExists);
                            doneIncrement();
                        }
                    }
                }
            },
            err => {
                Debug.Log("[WorldIO] Failed to fetch meshes. err=" + err);
                failure();
            }
        );
    }

    // this specific function is where the signal is sent - when we have some knowledge of a hex object,
    // there may or may not be hex mesh information
    void SignalHexes(int minx, int maxx, int miny, int maxy, bool generateMeshIfMissing) {
        if (onHex != null) {
            var required = new List<Point>();
            for (int x = minx; x <= maxx; x++) {
                for (int y = miny; y <= maxy; y++) {
                    HexModel model;
                    if ((model = world.GetHex(x, y)) != null) {
                        // determines if we need to still wait for meshes
                        if (Consts.Map.USE_ROAD_WATER_MESHES && !model.initialized) {
                            if (generateMeshIfMissing) {
                                required.Add(new Point(x, y));
                            }
                        } else {
                            onHex(model);
                        }
                    }
                }
            }

            // send meshes individually if there are missing with lazy generation happening
            GetHexMeshesAndSignal(required);
        }
    }

    void GetHexMeshesAndSignal(List<Point> required) {
        if (required == null || required.Count == 0) return;

        // The server is queried over the bounding box of the missing points. That box can include
        // hexes that were already signalled, so they may be signalled again.
        var minX = required.Select(point => point.x).Min();
        var maxX = required.Select(point => point.x).Max();
        var minY = required.Select(point => point.y).Min();
        var maxY = required.Select(point => point.y).Max();

        HexResource.Find(
            minX,
            maxX,
            minY,
            maxY,
            MainManager.instance,
            hexResources => {
                foreach (var hexResource in hexResources) {
                    // decorate server-known hexes as properly loaded
                    HexModel model;
                    if ((model = world.GetHex(hexResource.x, hexResource.y)) != null) {
                        model.SetMeshesAndUpdate(hexResource);
                        // calls signal again, but this is fine since objects should be listening to the request since the object is in the server resource request portion
                        onHex(model);
                    }

                    // After this loop, required holds only hexes the server has no mesh for. Those
                    // are generated locally.
                    required.RemoveAll(
                        p => p.x == hexResource.x && p.y == hexResource.y
                    );
                }

                // ask for image from map server, even on failure at this point
                // as we don't want to show a failure screen just because the internet cut out at this point
                GenerateHexMeshesAndSignal(required);
            },
            error => {
                // fallback to a lazy load which will cover this region appropriately, which can only happen in development
                if (Consts.DEBUG && Consts.USE_API_STUB) {
                    GenerateHexMeshesAndSignal(required);
                }
            }
        );
    }

    void GenerateHexMeshesAndSignal(List<Point> required) {
        // When offline, nothing is requested and the counters stay untouched.
        if (ConnectivityTester.connectivity.Value) {
            foreach (var requiredHex in required) {
                IncrementHexMeshGenRequestCount();
                MainManager.osmManager.GenerateHexMesh(
                    requiredHex.x,
                    requiredHex.y,
                    hexResource => {
                        IncrementHexMeshGenCompletedCount();

                        HexModel model;
                        if ((model = world.GetHex(requiredHex.x, requiredHex.y)) != null) {
                            model.SetMeshesAndUpdate(hexResource);
                            onHex(model);
                        }
                    },
                    IncrementHexMeshGenCompletedCount
                );
            }
            // CleanUp runs once, after every mesh request has been queued.
            MainManager.osmManager.CleanUp();
        }
    }

    void IncrementHexMeshGenRequestCount() {
        // -1 means no popup is shown. The popup opens once on the first request of a batch.
        if (hexMeshLoadingPopupId == -1) {
            hexMeshLoadingPopupId = uiManager.foregroundPopup.ShowPopup(PrefabStore.store.mapLoadingPopup, null, true);
        }

        hexMeshRequestCount++;
        hexMeshLastRequestTime = Time.time;
        // popup verification uses complete or was requested, so seed the value here
        hexMeshLastCompleteOrRequestTime = Time.time;
    }

    void IncrementHexMeshGenCompletedCount() {
        hexMeshCompletedCount++;
        // Both counters are reset once they meet. A request count of zero therefore means nothing
        // is outstanding, which TryCloseMapLoadingPopup relies on.
        if (hexMeshCompletedCount == hexMeshRequestCount) {
            hexMeshRequestCount = 0;
            hexMeshCompletedCount = 0;
        }

        hexMeshLastCompleteOrRequestTime = Time.time;
    }

    // called from map view, map zoom, and map view changing rects to check status
    public void TryCloseMapLoadingPopup() {
        // button input tagged
        if (hexMeshLoadingPopupId != -1 && MapLoadingPopupController.cancelRequest) {
            uiManager.foregroundPopup.HidePopup(hexMeshLoadingPopupId);
            hexMeshLoadingPopupId = -1;

            // just cancels innocuously
            hexMeshRequestVersion++;
            ignoreHexMeshRequestUntil = Time.time + 300f;
        }

        // closed map while still taking a while to fetch
        if (hexMeshLoadingPopupId != -1 && hexMeshRequestCount == 0 && Time.time - hexMeshLastRequestTime > 2.5f) {
            uiManager.foregroundPopup.HidePopup(hexMeshLoadingPopupId);
            hexMeshLoadingPopupId = -1;
        }
    }

    // Returns a list of hextiles inside the bound box
    static List<Point> AreaToHexTile(int minx, int maxx, int miny, int maxy) {
        List<Point> list = new List<Point>();
        //INDEXES, NOT point indexes
        minx = Mathf.FloorToInt(minx / (float)Consts.Map.HEX_TILE_SIZE);
        maxx = Mathf.FloorToInt(maxx / (float)Consts.Map.HEX_TILE_SIZE);
        miny = Mathf.FloorToInt(miny / (float)Consts.Map.HEX_TILE_SIZE);
        maxy = Mathf.FloorToInt(maxy / (float)Consts.Map.HEX_TILE_SIZE);
        for (int x = minx; x <= maxx; x++) {
            for (int y = miny; y <= maxy; y++) {
                list.Add(new Point(x, y));
            }
        }
        return list;
    }
}
