/*
 * Holds the paths and file names the tunnel uses for its binaries and data. Tool paths are
 * computed on each read from WorkingFolder and the binary tools layout, and data paths from
 * ApplicationCommonDataPath, so changing either root moves every derived path at its next read.
 * The two public setters validate their input, replace the layout or the data root, and return the
 * same instance for chaining. Several tool getters choose between x64 and x86 folders by OS or
 * process bitness, and some also check the disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public sealed class SdkConfiguration
    {
        internal const double MAXRPCTIMEOUT = 60000.0;

        internal const string X64Subdirectory = "x64";
        internal const string X86Subdirectory = "x86";
        /// <summary>
        /// Computed once at type load: CommonApplicationData joined with the process name minus
        /// anything after its last dot, e.g. a process named "my.app" gives
        /// &lt;CommonApplicationData&gt;\my.
        /// </summary>
        private static readonly string DefaultApplicationCommonDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().ProcessName));

        private string? workingFolder = null;

        /// <summary>
        /// Asks NetworkInterfaceCatalog on every read; the result is not cached.
        /// </summary>
        internal static bool IPV6ENABLED => NetworkInterfaceCatalog.IsIPv6Enabled();

        internal string WorkingFolder
        {
            // A null backing field, whether initial or after assigning null, falls back on every
            // read to the full path of the application base directory.
            get => workingFolder ?? Path.GetFullPath(AppContext.BaseDirectory);
            set => workingFolder = value;
        }

        internal string IPsecAdapterName { get; } = "IPsec tunnel";
        internal BinaryToolsDirectoryLayout BinaryToolsDirectoryLayout { get; private set; } = BinaryToolsDirectoryLayout.Default;
        /// <summary>
        /// Tool folders follow WorkingFolder\&lt;layout subdirectory&gt;\x86 or x64; with
        /// WorkingFolder C:\App and an OpenVPN subdirectory named "ovpn", this gives
        /// C:\App\ovpn\x86.
        /// </summary>
        internal string OpenVpn32Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.OpenVpnSubdirectory, X86Subdirectory);
        internal string OpenVpn64Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.OpenVpnSubdirectory, X64Subdirectory);

        internal string HydraTools32Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.HydraSubdirectory, X86Subdirectory);
        internal string HydraTools64Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.HydraSubdirectory, X64Subdirectory);

        internal string NetFilterApi32Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.NetFilterApiSubdirectory, X86Subdirectory);
        internal string NetFilterApi64Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.NetFilterApiSubdirectory, X64Subdirectory);

        /// <summary>
        /// The WireGuard config and binary log sit in the WireGuard subdirectory itself, not in its
        /// x86 or x64 folder.
        /// </summary>
        internal string WireguardConfigPath => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.WireguardSubdirectory, "tunnel.conf");
        internal string WireguardBinLogPath => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.WireguardSubdirectory, "log.bin");
        internal string WireguardTools32Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.WireguardSubdirectory, X86Subdirectory);
        internal string WireguardTools64Directory => Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.WireguardSubdirectory, X64Subdirectory);

        /// <summary>
        /// The WireGuard libraries, loaded into this process, follow its bitness and wg.exe the OS
        /// bitness; none checks whether the x64 folder exists.
        /// </summary>
        internal string WireguardLibraryPath
        {
            get
            {
                if (Environment.Is64BitProcess)
                {
                    return Path.Combine(WireguardTools64Directory, WireguardLibraryName);
                }

                return Path.Combine(WireguardTools32Directory, WireguardLibraryName);
            }
        }

        internal string WireguardTunnelLibraryPath
        {
            get
            {
                if (Environment.Is64BitProcess)
                {
                    return Path.Combine(WireguardTools64Directory, WireguardTunnelLibraryName);
                }

                return Path.Combine(WireguardTools32Directory, WireguardTunnelLibraryName);
            }
        }

        internal string WireguardExecutable
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return Path.Combine(WireguardTools64Directory, WireguardToolName);
                }

                return Path.Combine(WireguardTools32Directory, WireguardToolName);
            }
        }

        internal string SystemSpecifiedToolFolder
        {
            get
            {
                // The x64 folder is used only when the OS is 64-bit and that folder exists on
                // disk. Otherwise x86 is returned, even on a 64-bit OS, and the disk check is
                // repeated on every read.
                if (Environment.Is64BitOperatingSystem && HydraTools64Directory != null && Directory.Exists(HydraTools64Directory))
                {
                    return HydraTools64Directory;
                }

                return HydraTools32Directory;
            }
        }

        /// <summary>
        /// Follows SystemSpecifiedToolFolder, so it points into x86 when the x64 Hydra folder is
        /// missing.
        /// </summary>
        internal string HydraExecutable => Path.Combine(SystemSpecifiedToolFolder, HydraToolName);

        internal string NFApiPath
        {
            get
            {
                // Same rule as the Hydra folder: x64 needs both a 64-bit OS and an existing
                // NetFilter x64 folder.
                if (Environment.Is64BitOperatingSystem && Directory.Exists(NetFilterApi64Directory))
                {
                    return Path.Combine(NetFilterApi64Directory, NFApiToolName);
                }

                return Path.Combine(NetFilterApi32Directory, NFApiToolName);
            }
        }

        internal string OpenVpnExecutable
        {
            get
            {
                // The OpenVPN executable and the Wintun helper below use the identical test on the
                // OpenVPN x64 folder.
                if (Environment.Is64BitOperatingSystem && Directory.Exists(OpenVpn64Directory))
                {
                    return Path.Combine(OpenVpn64Directory, OpenVpnToolName);
                }

                return Path.Combine(OpenVpn32Directory, OpenVpnToolName);
            }
        }

        internal string OpenVpnWintunCreator
        {
            get
            {
                if (Environment.Is64BitOperatingSystem && Directory.Exists(OpenVpn64Directory))
                {
                    return Path.Combine(OpenVpn64Directory, OpenVpnWintunToolName);
                }

                return Path.Combine(OpenVpn32Directory, OpenVpnWintunToolName);
            }
        }

        /// <summary>
        /// File and service names are settable; derived paths pick up a new name at their next
        /// read.
        /// </summary>
        internal string WireguardLibraryName { get; set; } = "wireguard.dll";
        internal string WireguardTunnelLibraryName { get; set; } = "tunnel.dll";
        internal string WireguardToolName { get; set; } = "wireguard.exe";
        internal string WireguardServiceName { get; set; } = "WireGuard$tunnel";

        internal string NFApiToolName { get; set; } = "nfapi.dll";

        internal string HydraToolName { get; set; } = "hydra.exe";
        internal string OpenVpnToolName { get; set; } = "openvpn.exe";

        internal string OpenVpnWintunToolName { get; set; } = "wintun_c.exe";

        internal bool EnableHydraLogs { get; set; }

        internal string DomainByPassFile => Path.Combine(ConfigRootCommonDataPath, "bypass_domains_routes.xml");
        internal string DomainRouteViaVpnFile => Path.Combine(ConfigRootCommonDataPath, "route_via_vpn_domains_routes.xml");

        internal string WintunStoragePath => Path.Combine(ConfigRootCommonDataPath, "adapters.xml");
        internal string ProvideConfigFile => Path.Combine(ConfigRootCommonDataPath, "config.xml");
        internal string EncryptedConfigStorageFile => Path.Combine(ConfigRootCommonDataPath, "config-storage.bin");
        internal string ApplicationCommonDataPath { get; private set; } = DefaultApplicationCommonDataPath;

        /// <summary>
        /// Two roots sit under the data path: "system" for Hydra data and logs, and "unified-sdk"
        /// for SDK files. HydraLogFullFilePath thus resolves to &lt;data
        /// root&gt;\system\logs\hydra.log.
        /// </summary>
        internal string HydraRootCommonDataPath => Path.Combine(ApplicationCommonDataPath, "system");
        internal string ConfigRootCommonDataPath => Path.Combine(ApplicationCommonDataPath, "unified-sdk");
        internal string FireshieldDataPath => Path.Combine(ConfigRootCommonDataPath, "fireshield");
        internal string FireshieldConfigPath => Path.Combine(FireshieldDataPath, "fireshield");
        internal string ReportingDataPath => Path.Combine(ConfigRootCommonDataPath, "reports");
        internal string IsolatedStoragePath => Path.Combine(HydraRootCommonDataPath, "melrador");
        internal string HydraLogFolder => Path.Combine(HydraRootCommonDataPath, "logs");
        internal string AdapterConfigurationPath => Path.Combine(ConfigRootCommonDataPath, "adapter_config");
        internal string HydraLogFileName { get; } = "hydra.log";
        internal string HydraLogFullFilePath => Path.Combine(HydraLogFolder, HydraLogFileName);
        internal HydraLogLevel HydraLogLevel { get; set; } = HydraLogLevel.Trace;

        public SdkConfiguration()
        {
        }

        /// <summary>
        /// Null restores the default layout, and an empty or whitespace name throws
        /// ArgumentException. Otherwise the folder must already exist under the current
        /// WorkingFolder, so WorkingFolder has to be set first; a later WorkingFolder change is not
        /// rechecked.
        /// </summary>
        public SdkConfiguration SetBinaryToolsDirectoryLayout(string? binaryToolsSubdirectory)
        {
            if (binaryToolsSubdirectory == null)
            {
                BinaryToolsDirectoryLayout = BinaryToolsDirectoryLayout.Default;
                return this;
            }

            if (string.IsNullOrWhiteSpace(binaryToolsSubdirectory))
            {
                throw new ArgumentException("binaryToolsSubdirectory is invalid.");
            }

            if (!Directory.Exists(Path.Combine(WorkingFolder, binaryToolsSubdirectory)))
            {
                throw new DirectoryNotFoundException($"binaryToolsSubdirectory '{binaryToolsSubdirectory}' not found.");
            }

            BinaryToolsDirectoryLayout = new BinaryToolsDirectoryLayout(binaryToolsSubdirectory);

            return this;
        }

        public SdkConfiguration SetApplicationCommonDataPath(string? commonDataPath)
        {
            // Null falls back to the default data root, while an empty or whitespace path throws
            // ArgumentException.
            if (commonDataPath == null)
            {
                commonDataPath = DefaultApplicationCommonDataPath;
            }
            else if (string.IsNullOrWhiteSpace(commonDataPath))
            {
                throw new ArgumentException($"{nameof(commonDataPath)} is required", nameof(commonDataPath));
            }

            // A missing folder is created, parents included, before write access is checked.
            if (!Directory.Exists(commonDataPath))
            {
                Directory.CreateDirectory(commonDataPath);
            }

            Check.CheckWriteAccessPermissions(commonDataPath);

            // Stored only once the write-access call has returned.
            ApplicationCommonDataPath = commonDataPath;

            return this;
        }
    }
}
