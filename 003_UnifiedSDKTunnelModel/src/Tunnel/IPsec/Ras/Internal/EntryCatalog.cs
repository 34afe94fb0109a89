/*
 * Keeps an in-memory map from entry name to RASENTRY for one phonebook file, filled at
 * construction by listing names with RasEnumEntries and reading each entry's properties. Adding
 * writes a new IKEv2 VPN entry with RasSetEntryProperties and then reads it back, so the cache
 * holds what RAS stored, including the id it assigned. Removing deletes from the phonebook first
 * and drops the cached entry only after that succeeds. Lookups are served from the cache alone, so
 * changes made to the file by other means after construction are not seen.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RasBindings;
using RasBindings.Enums;
using RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
    internal sealed class EntryCatalog : IEntryCatalog
    {
        /// <summary>
        /// Both read loops treat this status as a request to retry with a larger buffer; any other
        /// nonzero status is thrown as a RasException.
        /// </summary>
        private const int ErrorBufferTooSmall = 603;

        private readonly string phoneBookPath;
        /// <summary>
        /// Uses the default case-sensitive string comparer, and Add in the constructor throws if
        /// enumeration ever yields the same name twice.
        /// </summary>
        private readonly Dictionary<string, RASENTRY> entries;

        public EntryCatalog(string phoneBookPath)
        {
            this.phoneBookPath = phoneBookPath;
            this.entries = new Dictionary<string, RASENTRY>();
            // Any RAS failure while listing names or reading one entry propagates out of the
            // constructor, so no catalog is built.
            var rasEntries = GetEntryNames(phoneBookPath);

            foreach (var entry in rasEntries)
            {
                var entryProperties = GetEntryProperties(phoneBookPath, entry.name);
                this.entries.Add(entry.name, entryProperties);
            }
        }

        /// <summary>Add a new VPN entry to the Windows phonebook</summary>
        /// <param name="profileName">Entry name as it will appear in the Windows profile</param>
        /// <param name="deviceName">Device name that will be used by Windows as Tap Adapter name</param>
        /// <param name="serverAddress">The server address to which the client will connect</param>
        /// <param name="addDefaultRoutes">If true, all client's traffic will be sent throughout the tunnel</param>
        /// <returns>A reference to an IEntry representing the new profile</returns>
        public IEntry AddVpnEntry(string profileName, string deviceName, Uri serverAddress, bool addDefaultRoutes)
        {
            // The same struct size goes into the size field, the unmanaged allocation and the byte
            // count passed to RasSetEntryProperties, so all three agree.
            var size = Marshal.SizeOf(typeof(RASENTRY));
            // For an absolute URI only the host becomes phoneNumber, dropping scheme, port and
            // path; a relative Uri is stored as its ToString text. Address fields are set to the
            // IPv4 or IPv6 any address, and the entry requires encryption and EAP with an
            // IKEv2-only strategy.
            var newEntry = new RASENTRY
            {
                size = size, autoDialDll = string.Empty, autoDialFunc = string.Empty,
                areaCode = string.Empty, channels = 0, countryCode = 0, countryId = 0,
                customAuthKey = 0, customDialDll = string.Empty,
                deviceName = deviceName, deviceType = "vpn",
                dialExtraPercent = 0, dialExtraSampleSeconds = 0, dialMode = 0,
                dnsAddress = new RASIPADDR {addr = System.Net.IPAddress.Any.GetAddressBytes()},
                dnsAddressAlt = new RASIPADDR {addr = System.Net.IPAddress.Any.GetAddressBytes()},
                encryptionType = RasEncryptionType.Require, entryType = RasEntryType.Vpn,
                frameSize = 0, framingProtocol = 0x00000001, hangUpExtraPercent = 0,
                hangUpExtraSampleSeconds = 0, id = Guid.Empty, idleDisconnectSeconds = 0,
                address = new RASIPADDR {addr = System.Net.IPAddress.Any.GetAddressBytes()},
                networkProtocols = RASNP.IP, options = RASEO.RequireDataEncryption | RASEO.RequireEap,
                phoneNumber = serverAddress.IsAbsoluteUri ? serverAddress.Host : serverAddress.ToString(), script = string.Empty,
                subentries = 0, vpnStrategy = RasVpnStrategy.IkeV2Only,
                winsAddress = new RASIPADDR {addr = System.Net.IPAddress.Any.GetAddressBytes()},
                winsAddressAlt = new RASIPADDR {addr = System.Net.IPAddress.Any.GetAddressBytes()},
                x25Address = string.Empty, x25Facilities = string.Empty, x25PadType = string.Empty,
                x25UserData = string.Empty, options2 = RASEO2.DoNotNegotiateMultilink | RASEO2.Internet | RASEO2.UseTypicalSettings,
                options3 = 0, dnsSuffix = string.Empty, tcpWindowSize = 0,
                prerequisitePhoneBook = string.Empty, prerequisiteEntryName = string.Empty, redialCount = 3,
                redialPause = 60, ipv4InterfaceMetric = 0, ipv6DnsAddress = new RASIPV6ADDR {addr = System.Net.IPAddress.IPv6Any.GetAddressBytes()},
                ipv6DnsAddressAlt = new RASIPV6ADDR {addr = System.Net.IPAddress.IPv6Any.GetAddressBytes()}, ipv6InterfaceMetric = 0,
                ipv6Address = new RASIPV6ADDR {addr = System.Net.IPAddress.IPv6Any.GetAddressBytes()}, ipv6PrefixLength = 0, networkOutageTime = 0,
            };

            // Exactly one flag is added: RemoteDefaultGateway in options when traffic should go
            // through the tunnel, otherwise DisableClassBasedStaticRoute in options2.
            if (addDefaultRoutes)
            {
                newEntry.options |= RASEO.RemoteDefaultGateway;
            }
            else
            {
                newEntry.options2 |= RASEO2.DisableClassBasedStaticRoute;
            }

            var entryPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(newEntry, entryPtr, true);
                // Writing under profileName creates the entry or overwrites one with that name; a
                // nonzero status throws, and the finally block still frees the buffer.
                NativeMethods.RasSetEntryProperties(phoneBookPath, profileName, entryPtr, size, IntPtr.Zero, 0)
                    .ThrowIfNotSuccess();

                // Reading back is needed to learn the id RAS assigned, since the struct sent
                // carried Guid.Empty.
                var addedEntry = GetEntryProperties(phoneBookPath, profileName);
                // Replaces any cached copy under the same name, since RAS has already written the
                // entry by then.
                entries[profileName] = addedEntry;

                return new Entry(addedEntry.id, profileName, phoneBookPath);
            }
            finally
            {
                Marshal.FreeHGlobal(entryPtr);
            }
        }

        /// <summary>
        /// Answers from the cache only; each hit builds a new Entry from the cached id and this
        /// catalog's phonebook path.
        /// </summary>
        public bool TryGetEntry(string profileName, out IEntry entry)
        {
            if (this.entries.TryGetValue(profileName, out var foundEntry) )
            {
                entry = new Entry(foundEntry.id, profileName, this.phoneBookPath);
                return true;
            }

            entry = null;
            return false;
        }

        public void RemoveEntry(string profileName)
        {
            // The phonebook is changed before the cache, so if RAS fails the exception leaves the
            // cached entry in place and both stay in step.
            NativeMethods.RasDeleteEntry(this.phoneBookPath, profileName).ThrowIfNotSuccess();
            this.entries.Remove(profileName);
        }

        /// <summary>
        /// Starts with room for one RASENTRYNAME; on the too-small status RasEnumEntries writes the
        /// needed byte count into entryNameStructSizePtr and the loop frees and reallocates that
        /// many bytes. With three entries, the first call fails and reports three struct sizes, and
        /// the second succeeds with entryCount 3. Only the first struct's size field is set, which
        /// the API reads to identify the struct version.
        /// </summary>
        private static RASENTRYNAME[] GetEntryNames(string phoneBookPath)
        {
            var entryNameStructSize = Marshal.SizeOf(typeof(RASENTRYNAME));
            var entryNameStructSizePtr = new IntPtr(entryNameStructSize);
            var entryCount = IntPtr.Zero;

            while (true)
            {
                // Set the size in the RASENTRYNAME structure.
                var rasEntryName = new RASENTRYNAME {size = entryNameStructSize};

                var entryNameStructPtr = Marshal.AllocHGlobal(entryNameStructSizePtr);
                try
                {
                    Marshal.StructureToPtr(rasEntryName, entryNameStructPtr, true);
                    var errorCode = NativeMethods.RasEnumEntries(IntPtr.Zero, phoneBookPath, entryNameStructPtr,
                        ref entryNameStructSizePtr, ref entryCount);

                    if (errorCode == 0)
                    {
                        // A count of zero or less returns an empty array without reading the
                        // buffer.
                        var count = entryCount.ToInt32();
                        if (count <= 0)
                            return Array.Empty<RASENTRYNAME>();

                        // Names are copied out as count contiguous structs of entryNameStructSize
                        // bytes each, before the finally block frees the buffer.
                        return InteropHelpers.CreateArrayOfUnmanagedStructures<RASENTRYNAME>(entryNameStructPtr,
                            entryNameStructSize, count);
                    }

                    if (errorCode != ErrorBufferTooSmall)
                        throw RasErrorHelper.CreateRasException(errorCode);
                }
                finally
                {
                    Marshal.FreeHGlobal(entryNameStructPtr);
                }
            }
        }

        /// <summary>
        /// Same grow-and-retry loop as GetEntryNames, but for one entry; if RAS reports a required
        /// size larger than RASENTRY, only the leading RASENTRY is marshaled back and the extra
        /// bytes are ignored.
        /// </summary>
        private static RASENTRY GetEntryProperties(string phoneBookPath, string entryName)
        {
            var entryPropertiesSize = Marshal.SizeOf(typeof(RASENTRY));
            var entryPropertiesSizePtr = new IntPtr(entryPropertiesSize);

            while (true)
            {
                // Set the size in the RasEntry structure.
                var rasEntry = new RASENTRY {size = entryPropertiesSize};

                var entryPropertiesPtr = Marshal.AllocHGlobal(entryPropertiesSizePtr);
                try
                {
                    Marshal.StructureToPtr(rasEntry, entryPropertiesPtr, true);

                    var errorCode = NativeMethods.RasGetEntryProperties(phoneBookPath, entryName, entryPropertiesPtr,
                        ref entryPropertiesSizePtr, IntPtr.Zero, IntPtr.Zero);

                    if (errorCode == 0)
                    {
                        return (RASENTRY) Marshal.PtrToStructure(entryPropertiesPtr, typeof(RASENTRY));
                    }

                    if(errorCode != ErrorBufferTooSmall)
                        throw RasErrorHelper.CreateRasException(errorCode);
                }
                finally
                {
                    Marshal.FreeHGlobal(entryPropertiesPtr);
                }
            }
        }
    }
}
