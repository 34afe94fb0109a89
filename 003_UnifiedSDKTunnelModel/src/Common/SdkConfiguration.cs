/*
 * Resolves every file-system location the tunnel SDK uses from two roots: a working folder holding
 * per-architecture binary tools, and an application data path holding configuration, logs and
 * storage files. Almost every path is an expression-bodied property recomputed on each read.
 * Nothing is cached, so a change to either root or to the binary tools layout shows up at once in
 * every derived path. Tool paths pick an x86, x64 or arm64 subfolder by architecture and throw
 * PlatformNotSupportedException for any other architecture. The two fluent setters validate their
 * input before changing anything and return the same instance for chaining. The tools subdirectory
 * is checked against the current WorkingFolder, so set that folder first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;
using IOPath = System.IO.Path;

 
namespace UnifiedSDK.Tunnel.Model.Common
{
    public sealed class SdkConfiguration
    {
        /// <summary>
        /// Computed once at type initialization by joining the common application data folder with
        /// the current process name. GetFileNameWithoutExtension removes any text after the last
        /// dot, so a process named "tunnel.host" yields "&lt;CommonApplicationData&gt;\tunnel".
        /// This value is both the initial ApplicationDataPath and the fallback
        /// SetApplicationCommonDataPath uses on null.
        /// </summary>
        private static readonly string DefaultApplicationCommonDataPath = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            System.IO.Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().ProcessName));

        internal string IPsecAdapterName { get; } = "IPsec tunnel";

        /// <summary>
        /// These architecture folder names come after each tool's subdirectory. OpenVpn, Hydra and
        /// WireGuard use all three, while the NetFilter API only has x86 and x64 directories here.
        /// </summary>
        internal const string X64Subdirectory = "x64";
        internal const string X86Subdirectory = "x86";
        internal const string Arm64Subdirectory = "arm64";

        /// <summary>
        /// Read once per process; every architecture switch below uses this value, save the two
        /// WireGuard libraries, which load into this process and so follow its own architecture.
        /// Changing the architecture reported at runtime has no effect after the type is initialized.
        /// </summary>
        private static readonly Architecture OSArchitecture
            = SdkEnvironment.GetOsArchitecture();

        /// <summary>
        /// Backing field for WorkingFolder; null means the default base directory is used.
        /// </summary>
        private string? workingFolder;

        public string NetFilterDriverName { get; set; }
        /// <summary>
        /// These file names are joined to tool directories by the path properties below. Because
        /// they are settable, the resolved paths change with them.
        /// </summary>
        internal string WireguardLibraryName { get; set; } = "wireguard.dll";
        internal string WireguardTunnelLibraryName { get; set; } = "tunnel.dll";
        internal string WireguardToolName { get; set; } = "wireguard.exe";
        internal const string WireguardServicePrefix = "WireGuard";
        internal string WireguardServiceName { get; set; } = "WireGuard$tunnel";
        internal string NFApiToolName { get; set; } = "nfapi.dll";
        internal string HydraToolName { get; set; } = "hydra.exe";
        internal string OpenVpnToolName { get; set; } = "openvpn.exe";
        /// <summary>
        /// The OpenSSL crypto and SSL libraries are the only names that differ per architecture:
        /// x86 uses the unsuffixed name, while x64 and arm64 carry a suffix.
        /// </summary>
        internal string OpenVpnLibcryptoLibraryNameX64 { get; set; } = "libcrypto-3-x64.dll";
        internal string OpenVpnLibcryptoLibraryNameX86 { get; set; } = "libcrypto-3.dll";
        internal string OpenVpnLibcryptoLibraryNameArm64 { get; set; } = "libcrypto-3-arm64.dll";
        internal string OpenVpnLibsslLibraryNameX64 { get; set; } = "libssl-3-x64.dll";
        internal string OpenVpnLibsslLibraryNameX86 { get; set; } = "libssl-3.dll";
        internal string OpenVpnLibsslLibraryNameArm64 { get; set; } = "libssl-3-arm64.dll";
        internal string OpenVpnLibpkcsLibraryName { get; set; } = "libpkcs11-helper-1.dll";
        internal string OpenVpnVcruntimeLibraryName { get; set; } = "vcruntime140.dll";
        internal string OpenVpnWintunToolName { get; set; } = "wintun_c.exe";
        internal string WintunLibraryName { get; set; } = "wintun.dll";
        internal string MelradorLibraryName { get; set; } = "melrador.dll";
        /// <summary>
        /// Queries the network interface catalog on every read, so the result can change while the
        /// process runs.
        /// </summary>
        internal static bool IPV6ENABLED => NetworkInterfaceCatalog.IsIPv6Enabled();
        internal string WorkingFolder
        {
            get
            {
                // Falls back to the application's base directory, made absolute, when no folder
                // has been assigned. Assigning null restores that fallback.
                return workingFolder ?? IOPath.GetFullPath(AppContext.BaseDirectory);
            }
            set
            {
                workingFolder = value;
            }
        }
        /// <summary>
        /// Joins the layout's base subdirectory directly to WorkingFolder. The per-tool directories
        /// below are joined without it.
        /// </summary>
        internal string BinaryToolsDirectoryFullPath => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.BaseSubdirectory);
        /// <summary>
        /// Each tools directory is WorkingFolder, then that tool's layout subdirectory, then an
        /// architecture folder. With WorkingFolder C:\app, OpenVpn64Directory is
        /// C:\app\&lt;OpenVpnSubdirectory&gt;\x64. None of these properties checks that the
        /// directory exists.
        /// </summary>
        internal string OpenVpn32Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.OpenVpnSubdirectory, X86Subdirectory);
        internal string OpenVpn64Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.OpenVpnSubdirectory, X64Subdirectory);
        internal string OpenVpnArm64Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.OpenVpnSubdirectory, Arm64Subdirectory);        
        internal string HydraTools32Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.HydraSubdirectory, X86Subdirectory);
        internal string HydraTools64Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.HydraSubdirectory, X64Subdirectory);
        internal string HydraToolsArm64Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.HydraSubdirectory, Arm64Subdirectory);
        internal string NetFilterApi32Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.NetFilterApiSubdirectory, X86Subdirectory);
        internal string NetFilterApi64Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.NetFilterApiSubdirectory, X64Subdirectory);
        internal string WireguardTools32Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.WireguardSubdirectory, X86Subdirectory);
        internal string WireguardTools64Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.WireguardSubdirectory, X64Subdirectory);
        internal string WireguardToolsArm64Directory => System.IO.Path.Combine(WorkingFolder, BinaryToolsDirectoryLayout.WireguardSubdirectory, Arm64Subdirectory);
        /// <summary>
        /// For example, an x86 process on an x64 OS gets WireguardTools32Directory\wireguard.dll
        /// here, while WireguardExecutablePath gives WireguardTools64Directory\wireguard.exe.
        /// </summary>
        internal string WireguardLibraryPath => RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X86 => IOPath.Combine(WireguardTools32Directory, WireguardLibraryName),
            Architecture.X64 => IOPath.Combine(WireguardTools64Directory, WireguardLibraryName),
            Architecture.Arm64 => IOPath.Combine(WireguardToolsArm64Directory, WireguardLibraryName),
            _ => throw new PlatformNotSupportedException($"Wireguard protocol is not supported on a {RuntimeInformation.ProcessArchitecture} architecture.")
        };
        /// <summary>
        /// Makes the same process-architecture choice as WireguardLibraryPath, for tunnel.dll; a
        /// process running as Arm or any other unlisted architecture throws on read.
        /// </summary>
        internal string WireguardTunnelLibraryPath => RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X86 => IOPath.Combine(WireguardTools32Directory, WireguardTunnelLibraryName),
            Architecture.X64 => IOPath.Combine(WireguardTools64Directory, WireguardTunnelLibraryName),
            Architecture.Arm64 => IOPath.Combine(WireguardToolsArm64Directory, WireguardTunnelLibraryName),
            _ => throw new PlatformNotSupportedException($"Wireguard protocol is not supported on a {RuntimeInformation.ProcessArchitecture} architecture.")
        };
        /// <summary>
        /// Reading this on an OS architecture other than X86, X64 or Arm64 (Arm, for example)
        /// throws PlatformNotSupportedException instead of returning a path.
        /// </summary>
        internal string WireguardExecutablePath => OSArchitecture switch
        {
            Architecture.X86 => IOPath.Combine(WireguardTools32Directory, WireguardToolName),
            Architecture.X64 => IOPath.Combine(WireguardTools64Directory, WireguardToolName),
            Architecture.Arm64 => IOPath.Combine(WireguardToolsArm64Directory, WireguardToolName),
            _ => throw new PlatformNotSupportedException($"Wireguard protocol is not supported on a {OSArchitecture} architecture.")
        };
        internal string HydraExecutablePath => OSArchitecture switch
        {
            Architecture.X86 => IOPath.Combine(HydraTools32Directory, HydraToolName),
            Architecture.X64 => IOPath.Combine(HydraTools64Directory, HydraToolName),
            Architecture.Arm64 => IOPath.Combine(HydraToolsArm64Directory, HydraToolName),
            _ => throw new PlatformNotSupportedException($"Hydra protocol is not supported on a {OSArchitecture} architecture.")
        };


        /// <summary>
        /// Returns only the folder, the same one that HydraExecutablePath, HydraWintunLibraryPath
        /// and HydraMelradorLibraryPath combine with a file name.
        /// </summary>
        internal string HydraExeDirectory => OSArchitecture switch
        {
            Architecture.X86 => HydraTools32Directory,
            Architecture.X64 => HydraTools64Directory,
            Architecture.Arm64 => HydraToolsArm64Directory,
            _ => throw new PlatformNotSupportedException($"Hydra protocol is not supported on a {OSArchitecture} architecture.")
        };
        /// <summary>
        /// Hydra and OpenVpn each resolve wintun.dll inside their own tools folder, so the one
        /// WintunLibraryName yields two different paths.
        /// </summary>
        internal string HydraWintunLibraryPath => OSArchitecture switch {
            Architecture.X86 => IOPath.Combine(HydraTools32Directory, WintunLibraryName),
            Architecture.X64 => IOPath.Combine(HydraTools64Directory, WintunLibraryName),
            Architecture.Arm64 => IOPath.Combine(HydraToolsArm64Directory, WintunLibraryName),
            _ => throw new PlatformNotSupportedException($"Hydra protocol is not supported on a {OSArchitecture} architecture.")
        };
        internal string HydraMelradorLibraryPath => OSArchitecture switch {
            Architecture.X86 => IOPath.Combine(HydraTools32Directory, MelradorLibraryName),
            Architecture.X64 => IOPath.Combine(HydraTools64Directory, MelradorLibraryName),
            Architecture.Arm64 => IOPath.Combine(HydraToolsArm64Directory, MelradorLibraryName),
            _ => throw new PlatformNotSupportedException($"Hydra protocol is not supported on a {OSArchitecture} architecture.")
        };
        /// <summary>
        /// Chosen by Environment.Is64BitOperatingSystem plus a directory check rather than by
        /// OSArchitecture, so this property never throws. A 64-bit OS, arm64 included, gets the x64
        /// path whenever that folder exists. Otherwise, or on a 32-bit OS, the x86 path is returned
        /// without checking that the file is there.
        /// </summary>
        internal string NFApiPath => Environment.Is64BitOperatingSystem && Directory.Exists(NetFilterApi64Directory)
            ? IOPath.Combine(NetFilterApi64Directory, NFApiToolName)
            : IOPath.Combine(NetFilterApi32Directory, NFApiToolName);

        /// <summary>
        /// All OpenVpn paths below share one architecture folder, so the executable, OpenSSL
        /// libraries, PKCS#11 helper, runtime and Wintun files have to sit together in it.
        /// </summary>
        internal string OpenVpnExecutablePath => OSArchitecture switch
        {
            Architecture.X86 => System.IO.Path.Combine(OpenVpn32Directory, OpenVpnToolName),
            Architecture.X64 => System.IO.Path.Combine(OpenVpn64Directory, OpenVpnToolName),
            Architecture.Arm64 => System.IO.Path.Combine(OpenVpnArm64Directory, OpenVpnToolName),
            _ => throw new PlatformNotSupportedException($"OpenVpn protocol is not supported on a {OSArchitecture} architecture.")
        };

        /// <summary>
        /// For example, an x86 OS gives OpenVpn32Directory\libcrypto-3.dll and an arm64 OS gives
        /// OpenVpnArm64Directory\libcrypto-3-arm64.dll.
        /// </summary>
        internal string OpenVpnLibcryptoLibraryPath => OSArchitecture switch
        {
            Architecture.X86 => System.IO.Path.Combine(OpenVpn32Directory, OpenVpnLibcryptoLibraryNameX86),
            Architecture.X64 => System.IO.Path.Combine(OpenVpn64Directory, OpenVpnLibcryptoLibraryNameX64),
            Architecture.Arm64 => System.IO.Path.Combine(OpenVpnArm64Directory, OpenVpnLibcryptoLibraryNameArm64),
            _ => throw new PlatformNotSupportedException($"OpenVpn protocol is not supported on a {OSArchitecture} architecture.")
        };

        internal string OpenVpnLibsslLibraryPath => OSArchitecture switch
        {
            Architecture.X86 => System.IO.Path.Combine(OpenVpn32Directory, OpenVpnLibsslLibraryNameX86),
            Architecture.X64 => System.IO.Path.Combine(OpenVpn64Directory, OpenVpnLibsslLibraryNameX64),
            Architecture.Arm64 => System.IO.Path.Combine(OpenVpnArm64Directory, OpenVpnLibsslLibraryNameArm64),
            _ => throw new PlatformNotSupportedException($"OpenVpn protocol is not supported on a {OSArchitecture} architecture.")
        };

        internal string OpenVpnLibpkcsLibraryPath => OSArchitecture switch
        {
            Architecture.X86 => System.IO.Path.Combine(OpenVpn32Directory, OpenVpnLibpkcsLibraryName),
            Architecture.X64 => System.IO.Path.Combine(OpenVpn64Directory, OpenVpnLibpkcsLibraryName),
            Architecture.Arm64 => System.IO.Path.Combine(OpenVpnArm64Directory, OpenVpnLibpkcsLibraryName),
            _ => throw new PlatformNotSupportedException($"OpenVpn protocol is not supported on a {OSArchitecture} architecture.")
        };

        internal string OpenVpnVcruntimeLibraryPath => OSArchitecture switch
        {
            Architecture.X86 => System.IO.Path.Combine(OpenVpn32Directory, OpenVpnVcruntimeLibraryName),
            Architecture.X64 => System.IO.Path.Combine(OpenVpn64Directory, OpenVpnVcruntimeLibraryName),
            Architecture.Arm64 => System.IO.Path.Combine(OpenVpnArm64Directory, OpenVpnVcruntimeLibraryName),
            _ => throw new PlatformNotSupportedException($"OpenVpn protocol is not supported on a {OSArchitecture} architecture.")
        };
        internal string OpenVpnWintunCreatorPath => OSArchitecture switch
        {
            Architecture.X86 => System.IO.Path.Combine(OpenVpn32Directory, OpenVpnWintunToolName),
            Architecture.X64 => System.IO.Path.Combine(OpenVpn64Directory, OpenVpnWintunToolName),
            Architecture.Arm64 => System.IO.Path.Combine(OpenVpnArm64Directory, OpenVpnWintunToolName),
            _ => throw new PlatformNotSupportedException($"OpenVpn protocol is not supported on a {OSArchitecture} architecture.")
        };

        internal string OpenVpnWintunLibraryPath => OSArchitecture switch
        {
            Architecture.X86 => System.IO.Path.Combine(OpenVpn32Directory, WintunLibraryName),
            Architecture.X64 => System.IO.Path.Combine(OpenVpn64Directory, WintunLibraryName),
            Architecture.Arm64 => System.IO.Path.Combine(OpenVpnArm64Directory, WintunLibraryName),
            _ => throw new PlatformNotSupportedException($"OpenVpn protocol is not supported on a {OSArchitecture} architecture.")
        };

        /// <summary>
        /// A fixed absolute path that depends on neither WorkingFolder nor ApplicationDataPath, so
        /// SetApplicationCommonDataPath does not move it.
        /// </summary>
        internal string QuirkFilePath => DefaultQuirkFilePath;
        private const string DefaultQuirkFilePath = @"c:\temp\unifiedsdk.quirk";
        internal string SystemDataPath => System.IO.Path.Combine(ApplicationDataPath, "system");
        internal string ConfigRootDataPath => System.IO.Path.Combine(ApplicationDataPath, "unified-sdk");
        internal string HydraIsolatedStoragePath => System.IO.Path.Combine(SystemDataPath, "melrador");
        internal string HydraLogFolder => System.IO.Path.Combine(SystemDataPath, "logs");
        internal string HydraLogFullFilePath => System.IO.Path.Combine(HydraLogFolder, "hydra.log");
        internal bool EnableHydraLogs { get; set; }
        internal string OpenVpnDataPath => System.IO.Path.Combine(SystemDataPath, "openvpn");
        internal string OpenVpnCertificateFilePath => System.IO.Path.Combine(OpenVpnDataPath, "cert.pem");
        internal string OpenVpnConfigFilePath => System.IO.Path.Combine(OpenVpnDataPath, "ovpn.cfg");
        internal string OpenVpnLogFilePath => System.IO.Path.Combine(OpenVpnDataPath, "ovpn.log");
        internal string OpenVpnAuthFilePath => System.IO.Path.Combine(OpenVpnDataPath, "auth.config");
        internal string WireguardDataPath => System.IO.Path.Combine(SystemDataPath, "wireguard");
        internal string WireguardConfigPath => System.IO.Path.Combine(WireguardDataPath, "tunnel.conf");
        internal string WireguardBinLogPath => System.IO.Path.Combine(WireguardDataPath, "log.bin");
        /// <summary>
        /// CrashStorage.Load reads the two domain route files and WintunStorageFilePath only when
        /// storage.xml is missing, and then deletes them.
        /// </summary>
        internal string DomainByPassFilePath => System.IO.Path.Combine(ConfigRootDataPath, "bypass_domains_routes.xml");
        internal string DomainRouteViaVpnFilePath => System.IO.Path.Combine(ConfigRootDataPath, "route_via_vpn_domains_routes.xml");
        /// <summary>
        /// CrashStorage.Load reads this combined file first, and its presence skips reading the
        /// older separate files.
        /// </summary>
        internal string CrashStorageFilePath => System.IO.Path.Combine(ConfigRootDataPath, "storage.xml");
        internal string WintunStorageFilePath => System.IO.Path.Combine(ConfigRootDataPath, "adapters.xml");
        internal string BackendConfigStorageFilePath => System.IO.Path.Combine(ConfigRootDataPath, "backend_config_storage.bin");
        internal string EncryptedConfigStorageFilePath => System.IO.Path.Combine(ConfigRootDataPath, "config-storage.bin");

        internal string FireshieldDataPath => System.IO.Path.Combine(ConfigRootDataPath, "fireshield");
        internal string ClientFireshieldConfigPath => System.IO.Path.Combine(FireshieldDataPath, "client_fireshield");
        internal string RemoteFireshieldConfigPath => System.IO.Path.Combine(FireshieldDataPath, "remote_fireshield");
        internal string ReportingDataPath => System.IO.Path.Combine(ConfigRootDataPath, "reports");

        internal string AdapterConfigurationPath => IOPath.Combine(ConfigRootDataPath, "adapter_config");

        /// <summary>
        /// Starts as the layout's Default and changes only through SetBinaryToolsDirectoryLayout.
        /// </summary>
        internal BinaryToolsDirectoryLayout BinaryToolsDirectoryLayout { get; private set; } = BinaryToolsDirectoryLayout.Default;
        /// <summary>
        /// Changes only through SetApplicationCommonDataPath, which creates and write-checks the
        /// folder first. Every data path above reads this value on each access.
        /// </summary>
        internal string ApplicationDataPath { get; private set; } = DefaultApplicationCommonDataPath;

        /// <summary>
        /// Hydra logging starts at level Trace, while EnableHydraLogs starts false.
        /// </summary>
        internal HydraLogLevel HydraLogLevel { get; set; } = HydraLogLevel.Trace;

        public bool IsAnalyticsEnabled { get; set; } = true;

        /// <summary>
        /// Call order matters: the existence check resolves binaryToolsSubdirectory against the
        /// current WorkingFolder, so WorkingFolder must be set before this call.
        /// </summary>
        public SdkConfiguration SetBinaryToolsDirectoryLayout(string binaryToolsSubdirectory)
        {
            // Null is the way to return to the default layout, and it skips validation.
            if (binaryToolsSubdirectory == null)
            {
                BinaryToolsDirectoryLayout = BinaryToolsDirectoryLayout.Default;
            }
            else
            {
                // Empty or whitespace text is rejected rather than treated like null, so "" throws
                // ArgumentException instead of resetting the layout.
                if (string.IsNullOrWhiteSpace(binaryToolsSubdirectory))
                {
                    throw new ArgumentException("binaryToolsSubdirectory is invalid.");
                }

                // Validation runs before the layout is replaced, so after either exception the
                // previous layout stays in effect.
                if (!Directory.Exists(System.IO.Path.Combine(WorkingFolder, binaryToolsSubdirectory)))
                {
                    throw new DirectoryNotFoundException($"binaryToolsSubdirectory '{binaryToolsSubdirectory}' not found.");
                }

                BinaryToolsDirectoryLayout = new BinaryToolsDirectoryLayout(binaryToolsSubdirectory);
            }

            // Returns the same instance so calls can chain, e.g.
            // config.SetBinaryToolsDirectoryLayout("tools").SetApplicationCommonDataPath(null).
            return this;
        }

        /// <summary>
        /// Null selects DefaultApplicationCommonDataPath, which then goes through the same create
        /// and write-check steps as a supplied path. Whitespace text throws ArgumentException.
        /// </summary>
        public SdkConfiguration SetApplicationCommonDataPath(string commonDataPath)
        {
            if (commonDataPath == null)
            {
                commonDataPath = DefaultApplicationCommonDataPath;
            }
            else if (string.IsNullOrWhiteSpace(commonDataPath))
            {
                throw new ArgumentException("commonDataPath is required");
            }

            // A missing folder is created, with any missing parents, before the write check so the
            // check has a directory to test.
            if (!Directory.Exists(commonDataPath))
            {
                Directory.CreateDirectory(commonDataPath);
            }

            Check.CheckWriteAccessPermissions(commonDataPath);

            // Assigned last, so if directory creation or the write check throws,
            // ApplicationDataPath keeps its earlier value.
            ApplicationDataPath = commonDataPath;
            return this;
        }
    }
}
