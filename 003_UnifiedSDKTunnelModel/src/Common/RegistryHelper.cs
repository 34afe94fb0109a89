/*
 * Splits a full registry path into one of five root hive keys and the subkey path below it,
 * throwing on empty input, on a missing separator or on an unknown hive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Helper class for registry related code.
/// </summary>
public static class RegistryHelper
{
    /// <summary>
    /// Only the full uppercase hive names are keys, so abbreviations such as HKLM are reported as
    /// unknown hives.
    /// </summary>
    private static readonly Dictionary<string, RegistryKey> HiveMapping = new()
    {
        { "HKEY_LOCAL_MACHINE", Registry.LocalMachine },
        { "HKEY_CURRENT_USER", Registry.CurrentUser },
        { "HKEY_CLASSES_ROOT", Registry.ClassesRoot },
        { "HKEY_USERS", Registry.Users },
        { "HKEY_CURRENT_CONFIG", Registry.CurrentConfig }
    };

    /// <summary>
    /// Parses a registry path String, throws Exception if the path isn't valid.
    /// </summary>
    /// <param name="fullPath"></param>
    /// <returns></returns>
    public static (RegistryKey hive, string path) ParseRegistryPath(string fullPath)
    {
        if (string.IsNullOrEmpty(fullPath))
        {
            throw new ArgumentException("The registry path cannot be null or empty.", nameof(fullPath));
        }

        int separatorIndex = fullPath.IndexOf('\\');
        // A bare hive name such as "HKEY_USERS" has no backslash and is rejected here, while
        // "HKEY_USERS\" passes with an empty subkey path.
        if (separatorIndex < 0)
        {
            throw new ArgumentException("The registry path must contain a valid hive.", nameof(fullPath));
        }

        // The path is split at the first backslash only, and the hive part is upper-cased with the
        // invariant culture. For example, "hkey_current_user\Software\App" yields
        // (Registry.CurrentUser, "Software\App").
        string hiveName = fullPath.Substring(0, separatorIndex).ToUpper(CultureInfo.InvariantCulture);
        string subKeyPath = fullPath.Substring(separatorIndex + 1);

        if (!HiveMapping.TryGetValue(hiveName, out RegistryKey? hive)) {
            throw new KeyNotFoundException($"Unknown registry hive: {hiveName}");
        }

        return (hive, subKeyPath);
    }
}
