/*
 * Manages a RAS phone book file and keeps an in-memory cache of each entry's RASENTRY properties,
 * keyed by entry name. The constructor enumerates every name in the file and reads the properties
 * of each. After that, the cache reflects the file only as far as this instance changes it.
 * AddVpnEntry and RemoveEntry write to the phone book first and then update the cache, while
 * TryGetEntry consults the cache alone. Native reads start with a one-structure buffer and retry
 * with the size RAS reports whenever it returns ERROR_BUFFER_TOO_SMALL. Any other RAS error
 * becomes a RasException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Extensions;
using RasBindings;
using RasBindings.Enums;
using RasBindings.Structures;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    internal sealed class EntryCatalog : IEntryCatalog
    {
        private readonly string _phoneBookPath;

        /// <summary>
        /// Uses the default ordinal, case-sensitive comparer; the Add in the constructor throws
        /// ArgumentException if a name appears twice.
        /// </summary>
        private readonly Dictionary<string, RASENTRY> _entryProperties;

        public EntryCatalog(string phoneBookPath)
        {
            Check.NotEmpty(phoneBookPath, nameof(phoneBookPath));
            _phoneBookPath = phoneBookPath;
            _entryProperties = new Dictionary<string, RASENTRY>();

            foreach (var name in EnumerateEntryNamesOrEmpty(phoneBookPath))
            {
                var properties = GetEntryProperties(phoneBookPath, name.name);
                _entryProperties.Add(name.name, properties);
            }
        }

        private static RASENTRYNAME[] EnumerateEntryNamesOrEmpty(string phonebookPath)
        {
            // RAS checks the size field of the first structure in the buffer, so it is set before
            // every call.
            var structSize = Marshal.SizeOf<RASENTRYNAME>();

            var bufferSize = new IntPtr(structSize);
            var entryCount = IntPtr.Zero;
            // On ERROR_BUFFER_TOO_SMALL, RasEnumEntries writes the needed byte count into
            // bufferSize and the loop allocates that much. For example, three entries make
            // bufferSize three times structSize and the second call succeeds.
            while (true)
            {
                var temp = new RASENTRYNAME
                {
                    size = structSize
                };
                var ptr = Marshal.AllocHGlobal(bufferSize);
                try
                {
                    Marshal.StructureToPtr(temp, ptr, true);

                    var error = NativeMethods.RasEnumEntries(IntPtr.Zero, phonebookPath, ptr, ref bufferSize, ref entryCount);
                    if (error == RasErrors.ERROR_BUFFER_TOO_SMALL)
                        continue;

                    if (error != RasErrors.SUCCESS)
                        throw RasErrorHelper.CreateRasException(error);

                    // entryCount is filled in by the call with the number of structures written.
                    var entries = entryCount.ToInt32();
                    if (entries > 0)
                        return InteropHelpers.CreateArrayOfUnmanagedStructures<RASENTRYNAME>(ptr, structSize, entries);

                    return Array.Empty<RASENTRYNAME>();
                }
                finally
                {
                    // Runs on continue, return and throw alike, so each retry frees its buffer
                    // before allocating a larger one.
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        private static RASENTRY GetEntryProperties(string phoneBookPath, string entryName)
        {
            // Uses the same grow-and-retry pattern as the enumeration: a too-small buffer leaves
            // RAS's required size in bufferSize for the next pass.
            var size = Marshal.SizeOf<RASENTRY>();
            var bufferSize = new IntPtr(size);
            RASENTRY result;
            while (true)
            {
                var temp = new RASENTRY
                {
                    size = size
                };
                var ptr = Marshal.AllocHGlobal(bufferSize);
                try
                {
                    Marshal.StructureToPtr(temp, ptr, true);

                    // The two zero pointers skip device-specific configuration data.
                    var error = NativeMethods.RasGetEntryProperties(
                            phoneBookPath,
                            entryName,
                            ptr,
                            ref bufferSize,
                            IntPtr.Zero,
                            IntPtr.Zero);
                    if (error == RasErrors.ERROR_BUFFER_TOO_SMALL)
                        continue;

                    if (error != RasErrors.SUCCESS)
                        throw RasErrorHelper.CreateRasException(error);

                    // Only the fixed RASENTRY part of the buffer is read; any extra bytes RAS
                    // returned are freed with it.
                    result = (RASENTRY) Marshal.PtrToStructure(ptr, typeof(RASENTRY));
                    break;
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return result;
        }

        public IEntry AddVpnEntry(
                string profileName,
                string deviceName,
                Uri serverAddress,
                bool addDefaultRoutes)
        {
            Check.NotEmpty(profileName, nameof(profileName));
            Check.NotEmpty(deviceName, nameof(deviceName));
            Check.NotNull(serverAddress, nameof(serverAddress));

            // Describes an IKEv2-only VPN entry that requires EAP and data encryption, runs IP
            // only, and redials up to three times. The server address is stored in the
            // phone-number field as the Uri's string.
            var size = Marshal.SizeOf<RASENTRY>();
            var propertiesToSet = new RASENTRY
            {
                size = size,
                autoDialDll = string.Empty,
                autoDialFunc = string.Empty,
                areaCode = string.Empty,
                channels = 0,
                countryCode = 0,
                countryId = 0,
                customAuthKey = 0,
                customDialDll = string.Empty,
                deviceName = deviceName,
                deviceType = "VPN",
                dialExtraPercent = 0,
                dialExtraSampleSeconds = 0,
                dialMode = 0,
                dnsAddress = new RASIPADDR
                {
                    addr = System.Net.IPAddress.Any.GetAddressBytes()
                },
                dnsAddressAlt = new RASIPADDR
                {
                    addr = System.Net.IPAddress.Any.GetAddressBytes()
                },
                encryptionType = RasEncryptionType.Require,
                entryType = RasEntryType.Vpn,
                frameSize = 0,
                framingProtocol = 1, // Point-to-Point Protocol (PPP). (Not the deprecated one).
                hangUpExtraPercent = 0,
                hangUpExtraSampleSeconds = 0,
                id = Guid.Empty,
                idleDisconnectSeconds = 0,
                address = new RASIPADDR
                {
                    addr = System.Net.IPAddress.Any.GetAddressBytes()
                },
                networkProtocols = RASNP.IP,
                options = RASEO.RequireDataEncryption
                        | RASEO.RequireEap,
                phoneNumber = serverAddress.ToString(),
                script = string.Empty,
                subentries = 0,
                vpnStrategy = RasVpnStrategy.IkeV2Only,
                winsAddress = new RASIPADDR
                {
                    addr = System.Net.IPAddress.Any.GetAddressBytes()
                },
                winsAddressAlt = new RASIPADDR
                {
                    addr = System.Net.IPAddress.Any.GetAddressBytes()
                },
                x25Address = string.Empty,
                x25Facilities = string.Empty,
                x25PadType = string.Empty,
                x25UserData = string.Empty,
                options2 = RASEO2.DoNotNegotiateMultilink
                        | RASEO2.UseTypicalSettings
                        | RASEO2.Internet,
                options3 = 0,
                dnsSuffix = string.Empty,
                tcpWindowSize = 0,
                prerequisitePhoneBook = string.Empty,
                prerequisiteEntryName = string.Empty,
                redialCount = 3,
                redialPause = 60,
                ipv4InterfaceMetric = 0,
                ipv6DnsAddress = new RASIPV6ADDR
                {
                    addr = System.Net.IPAddress.IPv6Any.GetAddressBytes()
                },
                ipv6DnsAddressAlt = new RASIPV6ADDR
                {
                    addr = System.Net.IPAddress.IPv6Any.GetAddressBytes()
                },
                ipv6InterfaceMetric = 0,
                ipv6Address = new RASIPV6ADDR
                {
                    addr = System.Net.IPAddress.IPv6Any.GetAddressBytes()
                },
                ipv6PrefixLength = 0,
                networkOutageTime = 0
            };
            // With default routes, all traffic goes through the remote gateway; without them, RAS
            // is told not to add a class-based route for the assigned address.
            if (addDefaultRoutes)
                propertiesToSet.options |= RASEO.RemoteDefaultGateway;
            else
                propertiesToSet.options2 |= RASEO2.DisableClassBasedStaticRoute;

            // A single allocation of exactly the structure size is enough here, since the buffer
            // is only written, not filled by RAS.
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(propertiesToSet, ptr, true);
                var status = NativeMethods.RasSetEntryProperties(_phoneBookPath, profileName, ptr, size, IntPtr.Zero, 0);
                // A failure throws after the buffer is freed and leaves the cache untouched.
                status.ThrowIfNotSuccess();
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            // A cached entry with the same name is replaced, matching the overwrite in the
            // phone book.
            var properties = GetEntryProperties(_phoneBookPath, profileName); // Get the actual properties - with the ID. Cache the result too.
            _entryProperties[profileName] = properties;
            return new Entry(properties.id, profileName, _phoneBookPath);
        }

        /// <summary>
        /// Reads only the cache, so entries added to the file by other code after construction are
        /// not found; each hit returns a new Entry.
        /// </summary>
        public bool TryGetEntry(string profileName, out IEntry entry)
        {
            Check.NotEmpty(profileName, nameof(profileName));

            if (_entryProperties.TryGetValue(profileName, out var properties))
            {
                entry = new Entry(properties.id, profileName, _phoneBookPath);
                return true;
            }

            // On a miss the out value is null.
            entry = default;
            return false;
        }

        /// <summary>
        /// The cache is updated only after the delete succeeds; removing a name that is not cached
        /// is a no-op.
        /// </summary>
        public void RemoveEntry(string profileName)
        {
            Check.NotEmpty(profileName, nameof(profileName));
            var status = NativeMethods.RasDeleteEntry(_phoneBookPath, profileName);
            status.ThrowIfNotSuccess();
            _entryProperties.Remove(profileName);
        }
    }
}
