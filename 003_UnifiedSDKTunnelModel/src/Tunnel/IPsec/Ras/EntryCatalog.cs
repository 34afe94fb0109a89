/*
 * Keeps an in-memory map from entry name to RASENTRY for one phonebook file, and creates or
 * deletes the single VPN entry named by its profile name. The constructor reads every entry name
 * through RasEnumEntries and then the properties of each entry, so the map is a snapshot taken at
 * construction. Later changes show up only when they are made through CreateVpnEntry or
 * RemoveEntry. Both native reads use the same retry loop: allocate a buffer of the current byte
 * size, and grow it when RAS answers ERROR_BUFFER_TOO_SMALL. TryGetEntry answers only from the
 * map.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    internal sealed class EntryCatalog
    {
        /// <summary>
        /// Name of the one entry this catalog creates and removes; other entries in the map are
        /// read but never changed.
        /// </summary>
        private readonly string profileName;
        private readonly string phoneBookPath;
        /// <summary>
        /// Snapshot keyed by entry name; Add throws on a key that is already present, which is why
        /// CreateVpnEntry removes the profile's entry first.
        /// </summary>
        private readonly Dictionary<string, RASENTRY> entries;

        public EntryCatalog(string profileName, string phoneBookPath)
        {
            this.profileName = profileName;
            this.phoneBookPath = phoneBookPath;
            entries = new Dictionary<string, RASENTRY>();

            var entryNames = GetEntryNames(phoneBookPath);

            foreach (var entryName in entryNames)
            {
                var entry = GetEntryProperties(phoneBookPath, entryName.name);
                entries.Add(entryName.name, entry);
            }
        }

        private static RASENTRYNAME[] GetEntryNames(string phoneBookPath)
        {
            var entryNameSize = Marshal.SizeOf<RASENTRYNAME>();
            // Starts with room for one RASENTRYNAME; RasEnumEntries writes the needed byte count
            // back through lpiBuffer, and the next pass allocates that size.
            var lpiBuffer = new IntPtr(entryNameSize);
            var bytesRequiredPtr = IntPtr.Zero;
            do
            {
                var rasEntryName = new RASENTRYNAME { size = entryNameSize };
                var ptrRasEntryName = Marshal.AllocHGlobal(lpiBuffer);
                try
                {
                    Marshal.StructureToPtr(rasEntryName, ptrRasEntryName, true);
                    var result = NativeMethods.RasEnumEntries(IntPtr.Zero,
                                                              phoneBookPath,
                                                              ptrRasEntryName,
                                                              ref lpiBuffer,
                                                              ref bytesRequiredPtr);
                    if (result == NativeMethods.ERROR_BUFFER_TOO_SMALL)
                    {
                        continue;
                    }
                    if (result != NativeMethods.SUCCESS)
                    {
                        throw RasErrorHelper.CreateRasException(result);
                    }

                    // The value returned through bytesRequiredPtr is read as the number of
                    // entries, not as bytes; e.g. 3 reads three structures at offsets 0, size and
                    // 2 × size.
                    var numberOfEntries = bytesRequiredPtr.ToInt32();
                    if (numberOfEntries > 0)
                    {
                        var entryNameStructures = InteropHelpers.CreateArrayOfUnmanagedStructures<RASENTRYNAME>(ptrRasEntryName,
                                                                                                                entryNameSize,
                                                                                                                numberOfEntries);
                        return entryNameStructures;
                    }

                    // An empty phonebook gives an empty array, so the constructor's loop adds
                    // nothing.
                    return Array.Empty<RASENTRYNAME>();
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrRasEntryName);
                }
            } while (true);
        }

        internal Entry CreateVpnEntry(string deviceName, Uri serverAddress, bool addDefaultRoutes)
        {
            // Deletes this profile's entry if it is in the map, so the Add below does not collide
            // with the old key.
            RemoveEntry();

            var entrySize = Marshal.SizeOf<RASENTRY>();
            // Requests an IKEv2-only VPN entry that requires data encryption and EAP, with
            // any/zero addresses for IP, DNS and WINS and an empty id; the phone number field
            // holds the string form of the server Uri.
            var rasEntry = new RASENTRY
            {
                size = entrySize,
                autoDialDll = String.Empty,
                autoDialFunc = String.Empty,
                areaCode = String.Empty,
                channels = 0,
                countryCode = 0,
                countryId = 0,
                customAuthKey = 0,
                customDialDll = String.Empty,
                deviceName = deviceName,
                deviceType = "vpn",
                dialExtraPercent = 0,
                dialExtraSampleSeconds = 0,
                dialMode = 0,
                dnsAddress = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() },
                dnsAddressAlt = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() },
                encryptionType = RasEncryptionType.Require,
                entryType = RasEntryType.Vpn,
                frameSize = 0,
                framingProtocol = 1,
                hangUpExtraPercent = 0,
                hangUpExtraSampleSeconds = 0,
                id = Guid.Empty,
                idleDisconnectSeconds = 0,
                address = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() },
                networkProtocols = RASNP.IP,
                options = RASEO.RequireDataEncryption | RASEO.RequireEap,
                phoneNumber = serverAddress.ToString(),
                script = String.Empty,
                subentries = 0,
                vpnStrategy = RasVpnStrategy.IkeV2Only,
                winsAddress = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() },
                winsAddressAlt = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() },
                x25Address = String.Empty,
                x25Facilities = String.Empty,
                x25PadType = String.Empty,
                x25UserData = String.Empty,
                options2 = RASEO2.DoNotNegotiateMultilink | RASEO2.Internet | RASEO2.UseTypicalSettings,
                options3 = 0,
                dnsSuffix = String.Empty,
                tcpWindowSize = 0,
                prerequisitePhoneBook = String.Empty,
                prerequisiteEntryName = String.Empty,
                redialCount = 3,
                redialPause = 60,
                ipv4InterfaceMetric = 0,
                ipv6DnsAddress = new RASIPV6ADDR { addr = IPAddress.IPv6Any.GetAddressBytes() },
                ipv6DnsAddressAlt = new RASIPV6ADDR { addr = IPAddress.IPv6Any.GetAddressBytes() },
                ipv6InterfaceMetric = 0,
                ipv6Address = new RASIPV6ADDR { addr = IPAddress.IPv6Any.GetAddressBytes() },
                ipv6PrefixLength = 0,
                networkOutageTime = 0
            };

            // With default routes, the remote-default-gateway option is set; without them,
            // class-based static routes are turned off instead.
            if (addDefaultRoutes)
                rasEntry.options |= RASEO.RemoteDefaultGateway;
            else
                rasEntry.options2 |= RASEO2.DisableClassBasedStaticRoute;

            var rasEntryPtr = Marshal.AllocHGlobal(entrySize);
            try
            {
                Marshal.StructureToPtr(rasEntry, rasEntryPtr, true);
                // The entry is written under profileName; if the write fails, nothing is cached
                // and the finally still frees the buffer.
                RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasSetEntryProperties(phoneBookPath, profileName, rasEntryPtr, entrySize, IntPtr.Zero, 0));

                // Reads back what RAS stored, so the cached RASENTRY and the returned Entry carry
                // the id RAS holds rather than the Guid.Empty that was sent.
                var adaptedRasEntry = GetEntryProperties(phoneBookPath, profileName);
                entries.Add(profileName, adaptedRasEntry);

                return new Entry(adaptedRasEntry.id, profileName, phoneBookPath);
            }
            finally
            {
                Marshal.FreeHGlobal(rasEntryPtr);
            }
        }

        private static RASENTRY GetEntryProperties(string phoneBookPath, string entryName)
        {
            var entrySize = Marshal.SizeOf<RASENTRY>();
            // bufferSize starts at the structure size; RasGetEntryProperties updates it through
            // ref when it needs more room, and each retry allocates that size.
            var bufferSize = new IntPtr(entrySize);
            do
            {
                var rasEntry = new RASENTRY { size = entrySize };
                var rasEntryPtr = Marshal.AllocHGlobal(bufferSize);
                try
                {
                    Marshal.StructureToPtr(rasEntry, rasEntryPtr, true);
                    var result = NativeMethods.RasGetEntryProperties(phoneBookPath,
                                                                     entryName,
                                                                     rasEntryPtr,
                                                                     ref bufferSize,
                                                                     IntPtr.Zero,
                                                                     IntPtr.Zero);
                    if (result == NativeMethods.ERROR_BUFFER_TOO_SMALL)
                    {
                        continue;
                    }

                    if (result != NativeMethods.SUCCESS)
                    {
                        throw RasErrorHelper.CreateRasException(result);
                    }

                    // Only the fixed RASENTRY part is copied out; any bytes past it are freed
                    // along with the buffer.
                    var ras = Marshal.PtrToStructure<RASENTRY>(rasEntryPtr);
                    return ras;
                }
                finally
                {
                    Marshal.FreeHGlobal(rasEntryPtr);
                }
            } while (true);
        }

        internal bool TryGetEntry(string profileName, out Entry entry)
        {
            // Looks only in the snapshot, not in the phonebook, and builds a new Entry on each
            // successful call.
            if (entries.TryGetValue(profileName, out var rasEntry))
            {
                entry = new Entry(rasEntry.id, profileName, phoneBookPath);
                return true;
            }

            entry = null;
            return false;
        }

        internal void RemoveEntry()
        {
            // Acts only when the profile is in the map; an entry of this name written to the
            // phonebook by other means after construction is not deleted here.
            if (entries.ContainsKey(profileName))
            {
                try
                {
                    RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasDeleteEntry(phoneBookPath, profileName));
                }
                catch { }
                entries.Remove(profileName);
            }
        }
    }
}
