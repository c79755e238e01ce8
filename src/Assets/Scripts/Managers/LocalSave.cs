using System.Collections.Generic;
using PRISAREN.API;
using UnityEngine;

public class LocalSave
{
	private static LocalSave _save;

	public static LocalSave save
	{
		get
		{
			if (_save == null)
			{
				_save = new LocalSave();
			}
			return _save;
		}
	}

	public static string userIdKey
	{
		get
		{
			if (Consts.DEBUG && MainManager.instance.useSave)
			{
				return "userId-" + MainManager.instance.saveName;
			}
			return "userId";
		}
	}

	private CacheHandler<WorldHexesModel> worldHexesModel;
	private CacheHandler<PlayerModel> playerCache;
	private CacheHandler<List<RunSummaryModel>> runCache;
	private CacheHandler<List<ExternalRunModel>> externalRunCache;
	private CacheHandler<List<PlayerHexModel>> empireCache;
	private CacheHandler<List<CastleModel>> castles;
	private CacheHandler<WorldEvent> eventCache;
	private CacheHandler<RunBackupModel> runBackup;
	private CacheHandler<Economy> economyCache;
	private CacheHandler<EconomyBackup> economyBackupCache;
	private CacheHandler<RunModel> rawRunCache;
	private CacheHandler<Dictionary<string, string>> saveDictCache;
	private CacheHandler<PRISAREN.API.SessionResource> sessionCache;
	
	private Dictionary<string, string> saveDict;

	private LocalSave()
	{
		CreateHandlers();
	}

	private void CreateHandlers()
	{
		if (worldHexesModel == null)
		{
			var debugSaveName = Consts.DEBUG && MainManager.instance.useSave ? "-" + MainManager.instance.saveName : string.Empty;

			var path = Application.persistentDataPath;
			worldHexesModel = new CacheHandler<WorldHexesModel>("world hex cache", path + "/world.dat" + debugSaveName, 3);
			playerCache = new CacheHandler<PlayerModel>("player cache", path + "/players.dat" + debugSaveName, 3);
			runCache = new CacheHandler<List<RunSummaryModel>>("run cache", path + "/runCache.dat" + debugSaveName);
			externalRunCache = new CacheHandler<List<ExternalRunModel>>("external run cache", path + "/externalRun.dat" + debugSaveName);
			empireCache = new CacheHandler<List<PlayerHexModel>>("empire cache", path + "/empire.dat" + debugSaveName);
			eventCache = new CacheHandler<WorldEvent>("event cache", path + "/events.dat" + debugSaveName, 3);
			saveDictCache = new CacheHandler<Dictionary<string, string>>("save dict cache", path + "/saveDict.dat" + debugSaveName, 3);
			runBackup = new CacheHandler<RunBackupModel>("run backup cache", path + "/runBackup.dat" + debugSaveName, 5);
			economyCache = new CacheHandler<Economy>("economy cache", path + "/economy.dat" + debugSaveName, 1);
			economyBackupCache = new CacheHandler<EconomyBackup>("economy backup cache", path + "/economy-backup.dat" + debugSaveName, 1);
			castles = new CacheHandler<List<CastleModel>>("castle cache", path + "/castles_v2.dat" + debugSaveName);
			
			if (Consts.DEBUG)
				sessionCache = new CacheHandler<PRISAREN.API.SessionResource>("debug session cache", path + "/debug_api.dat" + debugSaveName);
			else if (Consts.INTERNAL)
				sessionCache = new CacheHandler<PRISAREN.API.SessionResource>("internal session cache", path + "/internal_api.dat" + debugSaveName);
			else
				sessionCache = new CacheHandler<PRISAREN.API.SessionResource>("release session cache", path + "/api.dat" + debugSaveName);
			
			rawRunCache = new CacheHandler<RunModel>("raw runs", path + "/RawRuns.dat", 4);
		}
	}

	public void LoadSaveDict()
	{
		saveDict = saveDictCache.GetSingleCache();
		if (saveDict == null)
		{
			saveDict = new Dictionary<string, string>();
		}
	}

	public void SaveSaveDict()
	{
		saveDictCache.Cache(saveDict, true);
	}

	public void SetInt(string key, int value)
	{
		saveDict[key] = "" + value;
	}

	public int GetInt(string key)
	{
		saveDict.TryGetValue(key, out string value);
		if (string.IsNullOrEmpty(value))
		{
			return 0;
		}

		int i;
		if (int.TryParse(value, out i))
		{
			return i;
		}
		return 0;
	}

	public void SetFloat(string key, float value)
	{
		saveDict[key] = "" + value;
	}

	public float GetFloat(string key)
	{
		saveDict.TryGetValue(key, out string value);
		if (string.IsNullOrEmpty(value))
		{
			return 0;
		}

		float f;
		if (float.TryParse(value, out f))
		{
			return f;
		}
		return 0;
	}

	public void SetString(string key, string value)
	{
		saveDict[key] = value;
	}

	public string GetString(string key)
	{
		saveDict.TryGetValue(key, out string value);
		return value;
	}
	
	public void SetObject(string key, object obj) {
		saveDict[key] = JsonUtility.ToJson(obj);
	}
	
	public X GetObject<X>(string key) where X : class {
		saveDict.TryGetValue(key, out string value);
		if (string.IsNullOrEmpty(value)) return null;
		else {
			return JsonUtility.FromJson<X>(value);
		}
	}

	public void ClearCache(bool clearFallback = false, bool keepSession = false)
	{
		CreateHandlers();

		worldHexesModel.ClearCache(clearFallback);
		playerCache.ClearCache(clearFallback);
		eventCache.ClearCache(clearFallback);
		runBackup.ClearCache(true);
		economyCache.ClearCache(clearFallback);
		economyBackupCache.ClearCache(clearFallback);
		castles.ClearCache(clearFallback);
		runCache.ClearCache(clearFallback);
		externalRunCache.ClearCache(clearFallback);
		empireCache.ClearCache(clearFallback);
		rawRunCache.ClearCache(clearFallback);
		saveDictCache.ClearCache(clearFallback);

		if (!keepSession)
		{
			sessionCache.ClearCache(clearFallback);
		}

		PlayerPrefs.DeleteKey("RATE_POPUP_HAS_BEEN_REQUESTED");
	}

	public WorldHexesModel GetWorld()
	{
		return worldHexesModel.GetSingleCache();
	}

	public void CacheWorld(WorldHexesModel world)
	{
		worldHexesModel.Cache(world, true);
	}

	public PlayerModel GetPlayer()
	{
		var player = playerCache.GetSingleCache();
		if (player != null)
		{
			player.Validate(false, false, true);
		}
		return player;
	}

	public void CachePlayer(PlayerModel player)
	{
		playerCache.Cache(player, true);
	}

	public List<WorldEvent> GetEvents()
	{
		return eventCache.GetCache();
	}

	public void CacheEvents(List<WorldEvent> events)
	{
		eventCache.Cache(events, true);
	}

	public RunBackupModel GetRunBackup()
	{
		return runBackup.GetSingleCache();
	}

	public void CacheRunBackup(RunBackupModel run)
	{
		runBackup.Cache(run, true);
	}

	public void ClearRunBackup()
	{
		runBackup.ClearCache();
		runBackup.ClearFallbackCache();
	}

	public List<RunModel> GetRawRuns()
	{
		return rawRunCache.GetCache();
	}

	public void CacheRawRuns(List<RunModel> runs)
	{
		rawRunCache.Cache(runs, true);
	}

	public Economy GetEconomy()
	{
		var economy = economyCache.GetSingleCache();
		if (economy == null)
		{
			var backup = economyBackupCache.GetSingleCache();
			if (backup != null)
			{
				economy = new Economy(backup);
			}
		}
		return economy;
	}

	public void CacheEconomy(Economy economy)
	{
		var backup = economy.CreateBackup();
		if (economyCache.Cache(economy, true))
		{
			economyBackupCache.Cache(backup, true);
		}
	}

	public List<CastleModel> GetCastles()
	{
		var c = castles.GetSingleCache();
		return c;
	}

	public void CacheCastles(List<CastleModel> c)
	{
		castles.Cache(c, true);
	}

	public List<PlayerHexModel> GetEmpire()
	{
		return empireCache.GetSingleCache();
	}

	public void CacheEmpire(List<PlayerHexModel> empire)
	{
		empireCache.Cache(empire, true);
	}

	public List<RunSummaryModel> GetRuns()
	{
		return runCache.GetSingleCache();
	}
	
	public void CacheRuns(List<RunSummaryModel> runs)
	{
		runCache.Cache(runs, true);
	}

	public List<ExternalRunModel> GetExternalRuns()
	{
		return externalRunCache.GetSingleCache();
	}

	public void CacheExternalRuns(List<ExternalRunModel> externalRuns)
	{
		externalRunCache.Cache(externalRuns, true);
	}

	public SessionResource GetSessionCache()
	{
		return sessionCache.GetSingleCache();
	}

	public void CacheSession(SessionResource session)
	{
		sessionCache.Cache(session, true);
	}

	public void ClearSessionCache()
	{
		sessionCache.ClearCache(true);
	}
}
