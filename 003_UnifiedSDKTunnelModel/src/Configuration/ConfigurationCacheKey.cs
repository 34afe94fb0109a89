/*
 * Identifies one cached configuration by its name, carrier, device and request parameters. The
 * parameters are held as a set, so order and duplicates do not matter: keys built from {p1, p2}
 * and {p2, p1, p1} are equal and hash the same. Names and IDs must not be null and are compared
 * case-sensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedSDK.Core.Model.Configuration;

namespace UnifiedSDK.Tunnel.Model.Configuration
{
  internal sealed class ConfigurationCacheKey : IEquatable<ConfigurationCacheKey>
  {
    private readonly HashSet<ConfigRequestParameter> parameters;

    public ConfigurationCacheKey(
      string configName, string carrierId, string deviceId, IEnumerable<ConfigRequestParameter> parameters)
    {
      ConfigName = configName ?? throw new ArgumentNullException(nameof(configName));
      CarrierId = carrierId ?? throw new ArgumentNullException(nameof(carrierId));
      DeviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));

      // The HashSet constructor throws on a null sequence; the set uses the parameter type's
      // default equality.
      this.parameters = new HashSet<ConfigRequestParameter>(parameters);
    }

    public string ConfigName { get; private set; }

    public string CarrierId { get; private set; }

    public string DeviceId { get; private set; }

    /// <summary>
    /// Enumeration order of the set is not defined, which is why the cache sorts the parameters
    /// before serializing a key.
    /// </summary>
    public IEnumerable<ConfigRequestParameter> Parameters => parameters.AsEnumerable();

    public static bool operator ==(ConfigurationCacheKey left, ConfigurationCacheKey right)
    {
      if (left is null)
      {
        return right is null;
      }

      return left.Equals(right);
    }

    public static bool operator !=(ConfigurationCacheKey left, ConfigurationCacheKey right) =>
      !(left == right);

    public bool Equals(ConfigurationCacheKey other)
    {
      if (other is null)
      {
        return false;
      }

      return string.Equals(ConfigName, other.ConfigName, StringComparison.Ordinal)
             && string.Equals(CarrierId, other.CarrierId, StringComparison.Ordinal)
             && string.Equals(DeviceId, other.DeviceId, StringComparison.Ordinal)
             && parameters.SetEquals(other.parameters);
    }

    public override bool Equals(object obj) => Equals(obj as ConfigurationCacheKey);

    public override int GetHashCode()
    {
      var result = 17;

      result = (result * 23) + ConfigName.GetHashCode();
      result = (result * 23) + CarrierId.GetHashCode();
      result = (result * 23) + DeviceId.GetHashCode();

      var innerResult = 0;
      // Adding the hashes makes the result independent of order, matching the SetEquals check in
      // Equals.
      foreach (var key in parameters)
      {
        innerResult += key.GetHashCode();
      }

      result = (result * 23) + innerResult;

      return result;
    }
  }
}
