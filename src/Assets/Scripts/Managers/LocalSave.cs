/*
 * Persists game state on disk through one CacheHandler per kind of data, plus an in-memory string
 * dictionary for small settings. The single instance is created lazily through save, which builds
 * each handler with a path under Application.persistentDataPath. In debug builds with a chosen
 * save, the user id key and most paths gain the save name, so several saves can coexist. Call
 * LoadSaveDict before any Get or Set on the dictionary, and SaveSaveDict to write it to disk. The
 * economy keeps a separate backup that GetEconomy falls back on.
 */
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
				// A separate key per debug save, so each save keeps its own user id.
				return "userId-" + MainManager.instance.saveName;
			}
			return "userId";
		}
	}

	private CacheHandler<WorldHexesModel> worldHexesCache;
	private CacheHandler<PlayerModel> playerCache;
	private CacheHandler<List<RunSummaryModel>> runCache;
	private CacheHandler<List<ExternalRunModel>> externalRunCache;
	private CacheHandler<List<PlayerHexModel>> empireCache;
	private CacheHandler<List<CastleModel>> castleCache;
	private CacheHandler<WorldEvent> eventCache;
	private CacheHandler<RunBackupModel> runBackupCache;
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
		// Handlers are built once. ClearCache calls this method again, and this null check turns
		// that later call into a no-op.
		if (worldHexesCache == null)
		{
			var debugSaveName = Consts.DEBUG && MainManager.instance.useSave ? "-" + MainManager.instance.saveName : string.Empty;

			var path = Application.persistentDataPath;
			worldHexesCache = new CacheHandler<WorldHexesModel>("world hex cache", path + Consts.FS.world + debugSaveName, 3);
			playerCache = new CacheHandler<PlayerModel>("player cache", path + Consts.FS.players + debugSaveName, 3);
			runCache = new CacheHandler<List<RunSummaryModel>>("run cache", path + Consts.FS.runCache + debugSaveName);
			externalRunCache = new CacheHandler<List<ExternalRunModel>>("external run cache", path + Consts.FS.externalRun + debugSaveName);
			empireCache = new CacheHandler<List<PlayerHexModel>>("empire cache", path + Consts.FS.empire + debugSaveName);
			eventCache = new CacheHandler<WorldEvent>("event cache", path + Consts.FS.events + debugSaveName, 3);
			saveDictCache = new CacheHandler<Dictionary<string, string>>("save dict cache", path + Consts.FS.saveDict + debugSaveName, 3);
			runBackupCache = new CacheHandler<RunBackupModel>("run backup cache", path + Consts.FS.runBackup + debugSaveName, 5);
			economyCache = new CacheHandler<Economy>("economy cache", path + Consts.FS.economy + debugSaveName, 1);
			economyBackupCache = new CacheHandler<EconomyBackup>("economy backup cache", path + Consts.FS.economyBackup + debugSaveName, 1);
			castleCache = new CacheHandler<List<CastleModel>>("castle cache", path + Consts.FS.castles + debugSaveName);
			
			// Each build flavor reads and writes its own session file, so sessions do not carry
			// across debug, internal and release builds.
			if (Consts.DEBUG)
				sessionCache = new CacheHandler<PRISAREN.API.SessionResource>("debug session cache", path + "/debug_api.dat" + debugSaveName);
			else if (Consts.INTERNAL)
				sessionCache = new CacheHandler<PRISAREN.API.SessionResource>("internal session cache", path + "/internal_api.dat" + debugSaveName);
			else
				sessionCache = new CacheHandler<PRISAREN.API.SessionResource>("release session cache", path + "/api.dat" + debugSaveName);
			
			// Unlike the others, this path has no debug save-name suffix, so all debug saves share
			// one raw run file.
			rawRunCache = new CacheHandler<RunModel>("raw runs", path + "/RawRuns.dat", 4);
		}
	}

	public void LoadSaveDict()
	{
		saveDict = saveDictCache.GetSingleCache();
		// When no dictionary is stored it starts empty, so the getters return their defaults.
		if (saveDict == null)
		{
			saveDict = new Dictionary<string, string>();
		}
	}

	/// <summary>
	/// Setters only change memory; nothing reaches disk until this runs.
	/// </summary>
	public void SaveSaveDict()
	{
		saveDictCache.Cache(saveDict, true);
	}

	public void SetInt(string key, int value)
	{
		saveDict[key] = "" + value;
	}

	/// <summary>
	/// Missing, empty and unparsable values all return 0, e.g. a stored "abc" gives 0, so a stored
	/// 0 cannot be told apart from an absent key.
	/// </summary>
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

	/// <summary>
	/// Returns null when the key is absent.
	/// </summary>
	public string GetString(string key)
	{
		saveDict.TryGetValue(key, out string value);
		return value;
	}
	
	public void SetObject(string key, object obj) {
		saveDict[key] = JsonUtility.ToJson(obj);
	}
	
	/// <summary>
	/// Reads the JSON written by SetObject through JsonUtility. An absent or empty value gives
	/// null.
	/// </summary>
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

		worldHexesCache.ClearCache(clearFallback);
		playerCache.ClearCache(clearFallback);
		eventCache.ClearCache(clearFallback);
		// The run backup is always cleared with true, whatever clearFallback says.
		runBackupCache.ClearCache(true);
		economyCache.ClearCache(clearFallback);
		economyBackupCache.ClearCache(clearFallback);
		castleCache.ClearCache(clearFallback);
		runCache.ClearCache(clearFallback);
		externalRunCache.ClearCache(clearFallback);
		empireCache.ClearCache(clearFallback);
		rawRunCache.ClearCache(clearFallback);
		saveDictCache.ClearCache(clearFallback);

		if (!keepSession)
		{
			sessionCache.ClearCache(clearFallback);
		}

		// Also resets this PlayerPrefs flag, which lives outside the save dictionary.
		PlayerPrefs.DeleteKey("RATE_POPUP_HAS_BEEN_REQUESTED");
	}

	public WorldHexesModel GetWorld()
	{
		return worldHexesCache.GetSingleCache();
	}

	public void CacheWorld(WorldHexesModel world)
	{
		worldHexesCache.Cache(world, true);
	}

	public PlayerModel GetPlayer()
	{
		var player = playerCache.GetSingleCache();
		if (player != null)
		{
			// A loaded player always goes through Validate before it is returned.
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
		return runBackupCache.GetSingleCache();
	}

	public void CacheRunBackup(RunBackupModel run)
	{
		runBackupCache.Cache(run, true);
	}

	public void ClearRunBackup()
	{
		// Clears both the primary copy and the fallback copy of the run backup.
		runBackupCache.ClearCache();
		runBackupCache.ClearFallbackCache();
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
		// Falls back to the backup only when no primary economy is found, and rebuilds an Economy
		// from it.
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
		// The backup is taken before writing and is saved only when the primary write returns
		// true, so a failed primary write leaves the previous backup in place.
		var backup = economy.CreateBackup();
		if (economyCache.Cache(economy, true))
		{
			economyBackupCache.Cache(backup, true);
		}
	}

	public List<CastleModel> GetCastles()
	{
		return castleCache.GetSingleCache();
	}

	public void CacheCastles(List<CastleModel> c)
	{
		castleCache.Cache(c, true);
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
