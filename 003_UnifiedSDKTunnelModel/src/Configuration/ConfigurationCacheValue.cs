/*
 * Holds a cached config together with the time it was stored, and is kept in the cache as JSON.
 */
using System;
using System.Runtime.Serialization;
using UnifiedSDK.Core.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Configuration
{
  [DataContract]
  internal sealed class ConfigurationCacheValue
  {
    /// <summary>
    /// Used when the cache deserializes a stored value.
    /// </summary>
    public ConfigurationCacheValue()
    {
    }

    public ConfigurationCacheValue(Config config)
    {
      Config = config;
      // Stamped in local time with offset at construction.
      LastUpdated = DateTimeOffset.Now;
    }

    [DataMember]
    public Config Config { get; set; } = new Config();

    [DataMember]
    public DateTimeOffset LastUpdated { get; set; }
  }
}
