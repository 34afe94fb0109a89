/*
 * XML-serializable record of adapter descriptions and adapter ids, used to remove the registry
 * entries those adapters leave behind. ClearRegistryNetworkList deletes unmanaged network
 * signatures whose Source equals a constant and whose profile Description is listed, together with
 * that profile, when the profile was last connected within one second of its creation.
 * ClearRegistryTcpipParameters deletes each stored id's subkeys under the Tcpip Adapters and
 * Interfaces keys and drops the ids that were cleared from both. Failures are logged, not thrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace UnifiedSDK.Tunnel.Model.Common.Networking;

[Serializable]
[XmlRoot("WintunAdapterStorage")]
public class WintunAdapterStorage
{
    public Collection<string> AdapterDescriptions { get; private set; } = new Collection<string>();

    public Collection<string> AdapterIds { get; private set; } = new Collection<string>();

    internal void ClearRegistryNetworkList(ILogger logger)
    {
        // Signatures are selected by comparing their Source value against this constant.
        const uint wintuneSource = 512;

        // Reads 16 bytes as eight little-endian 16-bit fields: year, month, day of week, day,
        // hour, minute, second and millisecond. For example, bytes 0x0C,0x00 at offsets 2 and 3
        // give month 12. A shorter array or out-of-range values throw, and the per-signature
        // handler catches the throw.
        static DateTime GetDate(byte[] dateCreated)
        {
            var year = (dateCreated[1] << 8) | dateCreated[0];
            var month = (dateCreated[3] << 8) | dateCreated[2];
            var dayOfWeek = (dateCreated[5] << 8) | dateCreated[4];
            var day = (dateCreated[7] << 8) | dateCreated[6];
            var hrs = (dateCreated[9] << 8) | dateCreated[8];
            var min = (dateCreated[11] << 8) | dateCreated[10];
            var sec = (dateCreated[13] << 8) | dateCreated[12];
            var ms = (dateCreated[15] << 8) | dateCreated[14];

            return new DateTime(year, month, day, hrs, min, sec, ms);
        }

        try
        {
            using var namesKey = Registry.LocalMachine.OpenSubKey($"{@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Signatures\Unmanaged\"}", true);
            using var profileKey = Registry.LocalMachine.OpenSubKey($"{@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Profiles\"}", true);

            if (namesKey == null || profileKey == null)
                return;

            // GetSubKeyNames returns an array, so deleting signatures inside the loop does not
            // disturb it. Each signature has its own try, so one failure does not stop the rest.
            foreach (string subKeyName in namesKey.GetSubKeyNames())
            {
                try
                {
                    using var subKey = namesKey.OpenSubKey(subKeyName, true);

                    if (subKey == null)
                        continue;

                    // A missing Source value converts to 0.
                    uint source = Convert.ToUInt32(subKey.GetValue("Source"));

                    if (source == wintuneSource)
                    {
                        string? profileGuid = subKey.GetValue("ProfileGuid")?.ToString();

                        if (profileGuid == null)
                            continue;

                        using var profileSubKey = profileKey.OpenSubKey(profileGuid);

                        if (profileSubKey == null)
                            continue;

                        string? description = profileSubKey.GetValue("Description")?.ToString();

                        // Collection.Contains compares descriptions exactly, including case.
                        if (description == null || !AdapterDescriptions.Contains(description))
                            continue;

                        //according to analysis we can see that DateCreated are the same for Wintun network in almost all cases
                        //through this assumption we can assume that we can identity DateCreated and DateLastConnected

                        byte[]? arr = profileSubKey.GetValue("DateCreated") as byte[];
                        var dateCreated = arr == null ? DateTime.MinValue : GetDate(arr);

                        arr = profileSubKey.GetValue("DateLastConnected") as byte[];
                        var dateLastConnected = arr == null ? DateTime.MinValue : GetDate(arr);

                        // A profile is removed only when DateLastConnected is at most MaxDelay
                        // after DateCreated. A gap of half a second leads to removal. A missing
                        // DateCreated becomes DateTime.MinValue, which makes the gap so large that
                        // the profile is kept, while a missing DateLastConnected gives a negative
                        // gap and removal.
                        if (dateLastConnected - dateCreated > MaxDelay)
                        {
                            continue;
                        }
                        logger?.LogDebug($"[{nameof(ClearRegistryNetworkList)}] Removed profile \"{profileGuid}\" for adapter \"{description}\"");
                        // Each key handle is closed before its key is deleted, and the profile is
                        // deleted before the signature. If deleting the profile throws, the
                        // signature stays and the error is logged.
                        profileSubKey.Dispose();
                        profileKey.DeleteSubKeyTree(profileGuid);

                        subKey.Dispose();
                        namesKey.DeleteSubKey(subKeyName);
                    }
                }
                catch (Exception ex)
                {
                    logger?.LogError(ex, $"[{nameof(ClearRegistryNetworkList)}] Cannot remove profile for signature \"{subKeyName}\"");
                }
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, $"[{nameof(ClearRegistryNetworkList)}] Cannot clean wintun adapter networks from registry.");
        }
    }

    internal void ClearRegistryTcpipParameters(ILogger logger)
    {
        // Iterates over a copy because ids are removed from AdapterIds inside the loop. An id is
        // dropped only when both keys were cleared; if the Adapters key fails, && skips the
        // Interfaces key and the id stays for a later call.
        foreach (string tunnelNetworkInterfaceId in AdapterIds.ToList())
        {
            if (ClearRegistryByAdapterId(logger, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Adapters", tunnelNetworkInterfaceId)
                && ClearRegistryByAdapterId(logger, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces", tunnelNetworkInterfaceId))
            {
                AdapterIds.Remove(tunnelNetworkInterfaceId);
            }
        }
    }

    /// <summary>
    /// Null, empty and already present names are ignored, so repeated calls add no duplicates.
    /// </summary>
    internal void TryAddDescription(string adapterName)
    {
        if (string.IsNullOrEmpty(adapterName))
            return;
        if (!this.AdapterDescriptions.Contains(adapterName))
            this.AdapterDescriptions.Add(adapterName);
    }

    internal void TryAddId(string adapterId)
    {
        if (string.IsNullOrEmpty(adapterId))
            return;
        if (!this.AdapterIds.Contains(adapterId))
            this.AdapterIds.Add(adapterId);
    }

    internal void EnsureDefaultValue()
    {
        this.defaultAdapterNames.ForEach(new Action<string>(this.TryAddDescription));
    }

    /// <summary>
    /// Returns true when the base key is absent or no subkey matches; subkey names are compared
    /// ignoring case. Returns false only when a registry operation throws.
    /// </summary>
    private bool ClearRegistryByAdapterId(ILogger logger, string registryPath, string tunnelNetworkInterfaceId)
    {
        try
        {
            using var baseKey = Registry.LocalMachine.OpenSubKey(registryPath, true);

            if (baseKey == null)
                return true;

            string? id = baseKey.GetSubKeyNames().FirstOrDefault(x => x.Equals(tunnelNetworkInterfaceId, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrEmpty(id))
                baseKey.DeleteSubKeyTree(id);
            return true;
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, $"[{nameof(ClearRegistryByAdapterId)}] Cannot clean wintun adapter network with ID [{tunnelNetworkInterfaceId}] from [{registryPath}].");
            return false;
        }
    }

    private const int WintuneSource = 0X200;
    private readonly List<string> defaultAdapterNames = new List<string>();
    /// <summary>
    /// Largest gap between DateCreated and DateLastConnected for which a profile is still removed.
    /// </summary>
    private static readonly TimeSpan MaxDelay = TimeSpan.FromSeconds(1.0);
}
