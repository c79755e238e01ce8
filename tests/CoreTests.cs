using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's local save: CacheHandler files (with their version and PlayerPrefs copy) and LocalSave.
public class CoreSaveTests
{
    // the phone's storage for this run (LocalSave keeps the folder it first saw)
    static readonly string dir = Path.Combine(Path.GetTempPath(), "rae-core-" + Guid.NewGuid().ToString("N"));

    public CoreSaveTests()
    {
        EngineLoop.SetDataPath(dir);
    }

    static List<CastleModel> Castles(params string[] owners)
    {
        return owners.Select((o, i) => new CastleModel { id = i + "_" + (i + 1), x = i, y = i + 1, ownerName = o }).ToList();
    }

    [Fact]
    public void LocalSaveKeepsTheLatestSaveOfEachKind()
    {
        var save = LocalSave.save;
        save.CacheCastles(Castles("ann"));
        save.CacheEmpire(new List<PlayerHexModel> { new PlayerHexModel { x = 1, y = 2, district = 1 } });
        save.CacheEmpire(new List<PlayerHexModel> { new PlayerHexModel { x = 1, y = 2, district = 1 }, new PlayerHexModel { x = 3, y = 4, district = 2 } });

        Assert.Equal("ann", save.GetCastles().Single().ownerName);
        Assert.Equal(new[] { 1, 2 }, save.GetEmpire().Select(h => h.district));

        save.ClearCache(true);
        Assert.Null(save.GetCastles());
        Assert.Null(save.GetEmpire());
    }

    [Fact]
    public void CacheOfAnOlderVersionIsDroppedWithItsFallback()
    {
        var path = Path.Combine(dir, "castles-test.dat");
        new CacheHandler<CastleModel>("test castles", path, 2).Cache(Castles("ann", "bob"), true);

        Assert.Equal(new[] { "ann", "bob" }, new CacheHandler<CastleModel>("test castles", path, 2).GetCache().Select(c => c.ownerName));

        // the game now expects version 3: the old file and its PlayerPrefs copy are both dropped
        Assert.Null(new CacheHandler<CastleModel>("test castles", path, 3).GetCache());
        Assert.False(File.Exists(path));
        Assert.Null(new CacheHandler<CastleModel>("test castles", path, 2).GetCache());
    }

    [Fact]
    public void LostCacheFileIsReadBackFromPlayerPrefs()
    {
        var path = Path.Combine(dir, "castles-lost.dat");
        var handler = new CacheHandler<CastleModel>("lost castles", path, 1);
        handler.Cache(Castles("ann"), true);
        handler.Cache(Castles("bob")[0]);
        File.Delete(path);

        Assert.Equal(new[] { "ann", "bob" }, handler.GetCache().Select(c => c.ownerName));
    }
}
