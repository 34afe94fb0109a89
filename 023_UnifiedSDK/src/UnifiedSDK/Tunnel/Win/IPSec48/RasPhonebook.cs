/*
 * Caches the RAS entries of one phonebook file, read once at construction by enumerating names and
 * fetching each entry's properties. `CreateEntry` writes a new IKEv2 VPN entry, reads it back and
 * caches it. `DeleteEntry` removes an entry natively, then from the cache. `TryGetEntry` answers
 * from the cache alone. Both native reads share a grow-and-retry loop that reallocates after RAS
 * error 603.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeCommon;
using RasInterop;
using RasInterop.Enums;
using RasInterop.Structures;
using IEntry = UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.IEntry;

namespace UnifiedSDK.Tunnel.Win.IPSec48
{
    internal sealed class RasPhonebook : IPhonebook
    {
        private readonly string phonebookPath;
        /// <summary>
        /// Maps entry name to properties; `TryGetEntry` consults only this map, so entries added to
        /// the file elsewhere after construction are not seen.
        /// </summary>
        private readonly Dictionary<string, RasEntry> entries;
        public RasPhonebook(string path)
        {
            Integrity.Guard.Check();
            phonebookPath = path;
            entries = new Dictionary<string, RasEntry>();
            // `Dictionary.Add` throws `ArgumentException` if the enumeration yields a name twice.
            foreach (RasEntryName entryName in EnumerateEntries(path))
            {
                RasEntry properties = GetEntryProperties(path, entryName.EntryName);
                entries.Add(
                    entryName.EntryName,
                    properties
                );
            }
        }
        public IEntry CreateEntry(
            string name,
            string deviceName,
            Uri server,
            bool usePreSharedKey)
        {
            // The marshaled size is stored in `Size`, which tells the native call which structure
            // layout it receives, and it also sizes the unmanaged buffer.
            int size = Marshal.SizeOf(typeof(RasEntry));
            // Every address field is the IPv4 or IPv6 any address. The server URI's string form
            // becomes the phone number. `VpnStrategy` limits the entry to IKEv2, and redial is set
            // to 3 attempts with a pause of 60.
            RasEntry entry = new RasEntry
            {
                Size = size,
                AreaCode = string.Empty,
                Script = string.Empty,
                AutodialDll = string.Empty,
                CountryId = 0,
                CountryCode = 0,
                AlternateOffset = 0,
                FrameSize = 0,
                AutodialFunc = string.Empty,
                DeviceName = deviceName,
                DeviceType = ProtectedStrings.Table.Get(10348),
                Channels = 0,
                Reserved1 = 0,
                Reserved2 = 0,
                IpAddress = new RasIPv4Address
                {
                    Address = System.Net.IPAddress.Any.GetAddressBytes()
                },
                DnsAddress = new RasIPv4Address
                {
                    Address = System.Net.IPAddress.Any.GetAddressBytes()
                },
                FramingProtocol = RasFramingProtocol.Ppp,
                EntryType = RasEntryType.Vpn,
                SubEntries = 0,
                DialMode = 1,
                DialExtraPercent = 0,
                DialExtraSampleSeconds = 0,
                Id = Guid.Empty,
                HangUpExtraPercent = 0,
                DnsAddressAlt = new RasIPv4Address
                {
                    Address = System.Net.IPAddress.Any.GetAddressBytes()
                },
                NetworkProtocols = RasNetworkProtocols.Ip,
                Options2 = RasEntryOptions2.IPv6SpecificNameServers | RasEntryOptions2.IPv6ExplicitMetric,
                LocalPhoneNumber = server.ToString(),
                X25PadType = string.Empty,
                HangUpExtraSampleSeconds = 0,
                VpnStrategy = RasVpnStrategy.Ikev2Only,
                WinsAddress = new RasIPv4Address
                {
                    Address = System.Net.IPAddress.Any.GetAddressBytes()
                },
                WinsAddressAlt = new RasIPv4Address
                {
                    Address = System.Net.IPAddress.Any.GetAddressBytes()
                },
                X25Address = string.Empty,
                X25Facilities = string.Empty,
                X25UserData = string.Empty,
                CustomDialDll = string.Empty,
                Options = RasEntryOptions.SpecificNameServers | RasEntryOptions.DisableLcpExtensions | RasEntryOptions.RequireMsEncryptedPw,
                IdleDisconnectSeconds = 0,
                DnsSuffix = string.Empty,
                EncryptionType = 0,
                PrerequisitePbk = string.Empty,
                PrerequisiteEntry = string.Empty,
                RedialCount = 3,
                RedialPause = 60,
                CustomAuthKey = 0,
                IPv6DnsAddress = new RasIPv6Address
                {
                    Address = System.Net.IPAddress.IPv6Any.GetAddressBytes()
                },
                IPv6DnsAddressAlt = new RasIPv6Address
                {
                    Address = System.Net.IPAddress.IPv6Any.GetAddressBytes()
                },
                IPv4InterfaceMetric = 0,
                IPv6Address = new RasIPv6Address
                {
                    Address = System.Net.IPAddress.IPv6Any.GetAddressBytes()
                },
                IPv6InterfaceMetric = 0,
                IPv6PrefixLength = 0
            };

            // A pre-shared key adds a flag to `Options2`; otherwise `RequireSpap` joins
            // `RequireMsEncryptedPw` in `Options`.
            if (usePreSharedKey)
            {
                entry.Options2 |= RasEntryOptions2.UsePreSharedKey;
            }
            else
            {
                entry.Options |= RasEntryOptions.RequireSpap;
            }

            IntPtr buffer = Marshal.AllocHGlobal(size);

            try
            {
                Marshal.StructureToPtr(entry, buffer, true);
                // A nonzero result throws `RasException` before anything is cached.
                NativeMethods.RasSetEntryProperties(phonebookPath, name, buffer, size, IntPtr.Zero, 0).ThrowIfFailed();
                // The entry is read back so the cached `Id` is whatever the phonebook returns, not
                // the `Guid.Empty` written above.
                RasEntry created = GetEntryProperties(phonebookPath, name);
                // `Add` throws `ArgumentException` if the name is already in the cache.
                entries.Add(name, created);
                return new PhonebookEntry(created.Id, name, phonebookPath);
            }
            finally
            {
                // The unmanaged copy is freed whether the native calls succeed or throw.
                Marshal.FreeHGlobal(buffer);
            }
        }
        /// <summary>
        /// A new `PhonebookEntry` is built on each hit, so callers get separate objects for the
        /// same entry.
        /// </summary>
        public bool TryGetEntry(string name, out IEntry entry)
        {
            if (entries.TryGetValue(name, out RasEntry found))
            {
                entry = new PhonebookEntry(
                    found.Id,
                    name,
                    phonebookPath
                );
                return true;
            }
            entry = null;
            return false;
        }
        public void DeleteEntry(string name)
        {
            // The cache changes only after the native delete succeeds, since `ThrowIfFailed`
            // throws first; `Remove` does nothing for an uncached name.
            NativeMethods.RasDeleteEntry(phonebookPath, name).ThrowIfFailed();
            entries.Remove(name);
        }
        private static RasEntryName[] EnumerateEntries(string path)
        {
            int entrySize = Marshal.SizeOf(typeof(RasEntryName));
            // Starts with room for one `RasEntryName`; `RasEnumEntries` reports the needed byte
            // count through `bufferSize` and the number of entries through `count`.
            IntPtr bufferSize = new IntPtr(entrySize);
            IntPtr count = IntPtr.Zero;
            while (true)
            {
                RasEntryName first = new RasEntryName
                {
                    Size = entrySize
                };
                IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
                try
                {
                    Marshal.StructureToPtr(first, buffer, true);
                    int result = NativeMethods.RasEnumEntries(IntPtr.Zero, path, buffer, ref bufferSize, ref count);
                    if (result != 0)
                    {
                        // 603 is the RAS buffer-too-small error. `bufferSize` now holds the
                        // required size, and `continue` runs the `finally` block, freeing this
                        // buffer first. Example: with an `entrySize` of 1,000 bytes and three
                        // entries, the 1,000-byte call fails and the 3,000-byte retry succeeds.
                        if (result == 603)
                        {
                            continue;
                        }
                        throw RasErrorExtensions.CreateException(result);
                    }
                    // A zero count returns an empty array without reading the buffer.
                    int entryCount = count.ToInt32();
                    if (entryCount > 0)
                    {
                        // Entries lie back to back at `entrySize` strides and are copied into
                        // managed structs before the `finally` frees the buffer.
                        return NativeArray.ReadArray<RasEntryName>(buffer, entrySize, entryCount);
                    }
                    return Array.Empty<RasEntryName>();
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
        private static RasEntry GetEntryProperties(string path, string entryName)
        {
            int entrySize = Marshal.SizeOf(typeof(RasEntry));
            IntPtr bufferSize = new IntPtr(entrySize);
            while (true)
            {
                RasEntry request = new RasEntry
                {
                    Size = entrySize
                };
                IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
                try
                {
                    Marshal.StructureToPtr(request, buffer, true);
                    // Uses the same grow-and-retry pattern as `EnumerateEntries`; the two trailing
                    // zero pointers request no device-info data.
                    int result = NativeMethods.RasGetEntryProperties(path, entryName, buffer, ref bufferSize, IntPtr.Zero, IntPtr.Zero);
                    if (result != 0)
                    {
                        if (result == 603)
                        {
                            continue;
                        }
                        throw RasErrorExtensions.CreateException(result);
                    }
                    // Copies the native structure into a managed value before the buffer is freed;
                    // only the `RasEntry` layout is read, even if the buffer grew larger.
                    return (RasEntry)Marshal.PtrToStructure(
                        buffer,
                        typeof(RasEntry)
                    );
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }
}
