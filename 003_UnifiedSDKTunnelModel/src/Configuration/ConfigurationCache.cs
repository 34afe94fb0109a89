using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Configuration
{
  /// <summary>
  ///   Configuration cache that caches config values in memory ond on disk as well.
  /// </summary>
  internal sealed class ConfigurationCache : IDisposable
  {
    /// <summary>
    /// The whole cache is one dictionary that is encrypted and saved as a single unit; each
    /// mutation below rewrites it through Save.
    /// </summary>
    private readonly EncryptedStorage<ConcurrentDictionary<string, string>> storage;

    public ConfigurationCache(SdkConfiguration config, ILogger<ConfigurationCache> logger)
    {
      // The factory gives an empty ordinal-keyed dictionary when nothing is loaded; keys are JSON
      // text, so they must match exactly.
      storage = new EncryptedStorage<ConcurrentDictionary<string, string>>(
        config.EncryptedConfigStorageFilePath,
        logger,
        () => new ConcurrentDictionary<string, string>(StringComparer.Ordinal));
    }

    private ConcurrentDictionary<string, string> Cache => storage.Data;

    public void Dispose()
    {
      storage.Dispose();
    }

    /// <summary>
    ///   Loads cache values from disk.
    /// </summary>
    /// <param name="key">Decrypted memory value.</param>
    public void Load(string key)
    {
      storage.Load(key);
    }

    /// <summary>
    ///   Removes a value from the in-memory cache by key.
    /// </summary>
    public void RemoveValue(ConfigurationCacheKey key)
    {
      Cache.TryRemove(SerializeKey(key), out _);
      storage.Save();
    }

    /// <summary>
    ///   Sets value in the in-memory cache.
    /// </summary>
    public void SetValue(ConfigurationCacheKey key, ConfigurationCacheValue value)
    {
      Cache[SerializeKey(key)] = JsonHelper.SerializeObject(value);
      storage.Save();
    }

    public void Clear()
    {
      Cache.Clear();
      storage.Save();
    }

    /// <summary>
    ///   Returns value from the in-memory cache.
    /// </summary>
    /// <returns>The cached value, or null if there is none.</returns>
    public ConfigurationCacheValue TryGetValue(ConfigurationCacheKey key)
    {
      // A stored value is deserialized on each read, so callers get a fresh object and changing it
      // does not alter the cache.
      return Cache.TryGetValue(SerializeKey(key), out var text) ? JsonHelper.DeserializeObject<ConfigurationCacheValue>(text) : null;
    }

    private static string SerializeKey(ConfigurationCacheKey value)
    {
      var data = new ConfigurationCacheKeyData
      {
        ConfigName = value.ConfigName,
        Parameters = value.Parameters.OrderBy(x => x).ToArray(),
        CarrierId = value.CarrierId,
        DeviceId = value.DeviceId
      };
      return JsonHelper.SerializeObject(data);
    }

    [DataContract]
    private sealed class ConfigurationCacheKeyData
    {
      [DataMember]
      public string ConfigName { get; set; }

      [DataMember]
      public ConfigRequestParameter[] Parameters { get; set; }

      [DataMember]
      public string CarrierId { get; set; }

      [DataMember]
      public string DeviceId { get; set; }
    }
  }
}
