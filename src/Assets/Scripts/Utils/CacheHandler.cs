/*
 * Stores a list of X objects as a BinaryFormatter file at path, writes the format version to a
 * companion path + "_version" file, and mirrors the same list as base64 text in PlayerPrefs. Reads
 * use the file only when it and the version file exist and the version matches. Otherwise, or when
 * deserialization throws, they fall back to PlayerPrefs and may return null. Writes append to the
 * stored list unless told to overwrite, then rewrite the file, the version file and the fallback
 * copy in that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

public class CacheHandler<X> where X : class
{
    /// <summary>
    /// Version the stored data must carry; any other value in the version file makes GetCache
    /// discard the cache.
    /// </summary>
    private int expectedVersion;
    private string name;
    private string path;

    public CacheHandler(string name, string path, int expectedVersion = 0)
    {
        this.name = name;
        this.path = path;
        this.expectedVersion = expectedVersion;
    }

    /// <summary>
    /// PlayerPrefs key for the fallback copy: name prefixed with LocalSave.userIdKey.
    /// </summary>
    public string saveKey
    {
        get
        {
            return LocalSave.userIdKey + name;
        }
    }

    public List<X> GetCache()
    {
        if (!File.Exists(path))
        {
            Debug.LogWarning("[CacheHandler:" + name + "] no cache found");
            return FallbackGetCache();
        }

        if (!File.Exists(path + "_version"))
        {
            Debug.LogWarning("[CacheHandler:" + name + "] version file is missing");
            return FallbackGetCache();
        }

        // Version text that is not an integer makes int.Parse throw here instead of falling back.
        int version = int.Parse(File.ReadAllText(path + "_version"));
        if (version != expectedVersion)
        {
            Debug.LogWarning("[CacheHandler:" + name + "] outdated version of the cache");
            // Passing true also deletes the PlayerPrefs copy, so the fallback call below finds no
            // string and returns null; a version mismatch therefore yields no data.
            ClearCache(true);
            return FallbackGetCache();
        }

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(path, FileMode.Open);
        List<X> result;
        try
        {
            // If the stored object is not a List<X>, as yields null and the fallback is not tried.
            result = bf.Deserialize(file) as List<X>;
        }
        catch (Exception e)
        {
            Debug.LogError($"[CACHE - {name}] Failed to load cache. Exception={e.Message}");
            result = FallbackGetCache();
        }
        file.Close();

        return result;
    }

    /// <summary>
    /// Decodes the base64 PlayerPrefs string; a missing or empty key and any decode failure both
    /// give null.
    /// </summary>
    private List<X> FallbackGetCache()
    {
        Debug.LogWarning($"[CACHE - {name}] Using fallback cache");
        string str = PlayerPrefs.GetString(saveKey);
        if (string.IsNullOrEmpty(str))
        {
            Debug.LogWarning($"[CACHE - {name}] Fallback load failed. Exception=no fallback");
            return null;
        }

        try
        {
            object obj = StringToObject(str);
            return obj as List<X>;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[CACHE - {name}] Fallback load failed. Exception={e.Message}");
            return null;
        }
    }

    /// <summary>
    /// First stored element, or null when the cache is missing, unreadable or empty.
    /// </summary>
    public X GetSingleCache()
    {
        List<X> cache = GetCache();
        if (cache != null && cache.Count > 0)
        {
            return cache[0];
        }
        return null;
    }

    /// <summary>
    /// Unless overwrite is set, loads the existing list and appends newElements; if that load
    /// fails, the write starts from an empty list and earlier contents are lost. Example: with [a,
    /// b] stored, Cache([c]) stores [a, b, c], and with overwrite it stores [c].
    /// </summary>
    public bool Cache(List<X> newElements, bool overwrite = false)
    {
        List<X> cache;
        if (File.Exists(path) && !overwrite)
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(path, FileMode.Open);
            try
            {
                cache = bf.Deserialize(file) as List<X>;
            }
            catch
            {
                Debug.LogError($"[CACHE - {name}] Failed to load cache");
                cache = new List<X>();
            }
            file.Close();
        }
        else
        {
            cache = new List<X>();
        }

        cache.AddRange(newElements);

        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Create(path))
            {
                bf.Serialize(file, cache);
            }
            // The version file is written only after the data file, and the fallback copy after
            // that; a failure in any step returns false.
            File.WriteAllText(path + "_version", expectedVersion.ToString());

            // FALLBACK SAVE
            PlayerPrefs.SetString(saveKey, ObjectToString(cache));

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Single-element form of the list overload, with the same read, append and write order; it
    /// also logs the exception on failure.
    /// </summary>
    public bool Cache(X element, bool overwrite = false)
    {
        List<X> cache;
        if (File.Exists(path) && !overwrite)
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(path, FileMode.Open);
            try
            {
                cache = bf.Deserialize(file) as List<X>;
            }
            catch
            {
                Debug.LogError($"[CACHE - {name}] Failed to load cache");
                cache = new List<X>();
            }
            file.Close();
        }
        else
        {
            cache = new List<X>();
        }

        cache.Add(element);

        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Create(path))
            {
                bf.Serialize(file, cache);
            }
            File.WriteAllText(path + "_version", expectedVersion.ToString());

            // FALLBACK CACHE
            PlayerPrefs.SetString(saveKey, ObjectToString(cache));

            return true;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            return false;
        }
    }

    public void ClearCache(bool clearFallback = false)
    {
        File.Delete(path);
        File.Delete(path + "_version");
        if (clearFallback)
        {
            ClearFallbackCache();
        }
    }

    public void ClearFallbackCache()
    {
        PlayerPrefs.DeleteKey(saveKey);
    }

    // FALLBACK SAVE SYSTEM
    // serialize string using base64
    private string ObjectToString(object obj)
    {
        using (var stream = new MemoryStream())
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, obj);
            return Convert.ToBase64String(stream.ToArray());
        }
    }

    /// <summary>
    /// The stream wraps the decoded bytes, Write overwrites them with the same bytes, and resetting
    /// Position to 0 lets Deserialize read from the start.
    /// </summary>
    private object StringToObject(string base64String)
    {
        byte[] bytes = Convert.FromBase64String(base64String);
        using (var stream = new MemoryStream(bytes, 0, bytes.Length))
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            IFormatter formatter = new BinaryFormatter();
            return formatter.Deserialize(stream);
        }
    }
}
