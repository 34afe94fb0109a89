/*
 * Resolves where the tunnel SDK finds its native tool binaries and where it keeps its runtime
 * data. Almost every path is a property computed on each read, so a change to the working folder,
 * tool layout or data root shows up at once in every derived path. Tool paths are built as working
 * folder, then layout subdirectory, then an architecture folder (86x, amd64 or arm64), then the
 * file name. Data paths hang off ApplicationDataPath in a SystemData subtree and a ConfigData
 * subtree. The two public setters validate their input, fall back to defaults on null and return
 * the same instance for chaining.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public sealed class SdkConfiguration
    {
        public string NetFilterDriverName { get; set; } = $"WFPAPI";

        /// <summary>
        /// Evaluated through NetworkSupport on every access; nothing is cached here, so repeated
        /// reads may repeat the check.
        /// </summary>
        internal static bool IPV6ENABLED => NetworkSupport.IsIpv6Enabled();

        internal string IPsecAdapterName => $"Microsoft IKEv2 Adapter";
        internal string WireguardLibraryName { get; set; } = $"wireguard.dll";
        internal string WireguardTunnelLibraryName { get; set; } = $"tunnel.dll";
        internal string WireguardToolName { get; set; } = $"wg.exe";
        internal string WireguardServiceName { get; set; } = $"wireguard_service";
        internal string NFApiToolName { get; set; } = $"nfapi.exe";
        internal string HydraToolName { get; set; } = $"Hydra.exe";
        internal string OpenVpnToolName { get; set; } = $"openvpn.exe";
        internal string OpenVpnWintunToolName { get; set; } = $"openvpn-wintun.exe";

        private string _workingFolder;

        /// <summary>
        /// A null backing field stands for the application base directory, resolved to a full path
        /// on each read; assigning null restores that default.
        /// </summary>
        internal string WorkingFolder
        {
            get { return this._workingFolder ?? Path.GetFullPath(AppContext.BaseDirectory); }
            set { this._workingFolder = value; }
        }

        /// <summary>
        /// Starts as Default and is only replaced by SetBinaryToolsDirectoryLayout, which checks
        /// its folder against WorkingFolder at call time.
        /// </summary>
        internal Tunnel.BinaryToolsDirectoryLayout BinaryToolsDirectoryLayout { get; private set; } = Tunnel.BinaryToolsDirectoryLayout.Default;

        /// <summary>
        /// The 32-bit folder is named "86x" for every tool. Example: working folder W and layout
        /// subdirectory S give W\S\86x.
        /// </summary>
        internal string OpenVpn32Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.OpenVpnSubdirectory, "86x");
        internal string OpenVpn64Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.OpenVpnSubdirectory, "amd64");
        internal string OpenVpnArm64Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.OpenVpnSubdirectory, "arm64");
        internal string HydraTools32Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.HydraSubdirectory, "86x");
        internal string HydraTools64Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.HydraSubdirectory, "amd64");
        internal string HydraToolsArm64Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.HydraSubdirectory, "arm64");
        internal string NetFilterApi32Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.NetFilterApiSubdirectory, "86x");
        internal string NetFilterApi64Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.NetFilterApiSubdirectory, "amd64");

        internal string WireguardTools32Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.WireguardSubdirectory, "86x");
        internal string WireguardTools64Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.WireguardSubdirectory, "amd64");
        internal string WireguardToolsArm64Directory => Path.Combine(this.WorkingFolder, this.BinaryToolsDirectoryLayout.WireguardSubdirectory, "arm64");

        internal string WireguardLibraryPath
        {
            get
            {
                // Selection follows the process bitness, not OSArchitecture, so a 32-bit process
                // on 64-bit Windows gets the 86x folder. Any other architecture throws
                // PlatformNotSupportedException on every read.
                switch (RuntimeInformation.ProcessArchitecture)
                {
                    case Architecture.X86: return Path.Combine(this.WireguardTools32Directory, this.WireguardLibraryName);
                    case Architecture.X64: return Path.Combine(this.WireguardTools64Directory, this.WireguardLibraryName);
                    case Architecture.Arm64: return Path.Combine(this.WireguardToolsArm64Directory, this.WireguardLibraryName);
                    default: throw new PlatformNotSupportedException($"Not supported architecture {RuntimeInformation.ProcessArchitecture}");
                }
            }
        }

        /// <summary>
        /// Uses the same process-architecture choice as WireguardLibraryPath, so both WireGuard
        /// DLLs always come from one folder.
        /// </summary>
        internal string WireguardTunnelLibraryPath
        {
            get
            {
                switch (RuntimeInformation.ProcessArchitecture)
                {
                    case Architecture.X86: return Path.Combine(this.WireguardTools32Directory, this.WireguardTunnelLibraryName);
                    case Architecture.X64: return Path.Combine(this.WireguardTools64Directory, this.WireguardTunnelLibraryName);
                    case Architecture.Arm64: return Path.Combine(this.WireguardToolsArm64Directory, this.WireguardTunnelLibraryName);
                    default: throw new PlatformNotSupportedException($"Not supported architecture {RuntimeInformation.ProcessArchitecture}");
                }
            }
        }

        internal string WireguardExecutablePath
        {
            get
            {
                // Unlike the DLL paths, this follows OSArchitecture: a 32-bit process on 64-bit
                // Windows loads the DLLs from 86x but gets wg.exe from amd64. Any other OS
                // architecture throws on read.
                switch (RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X86: return Path.Combine(this.WireguardTools32Directory, this.WireguardToolName);
                    case Architecture.X64: return Path.Combine(this.WireguardTools64Directory, this.WireguardToolName);
                    case Architecture.Arm64: return Path.Combine(this.WireguardToolsArm64Directory, this.WireguardToolName);
                    default: throw new PlatformNotSupportedException($"Not supported architecture {RuntimeInformation.OSArchitecture}");
                }
            }
        }

        internal string HydraExecutablePath
        {
            get
            {
                // Chosen by OS architecture. Example: an X64 OS with working folder W and Hydra
                // subdirectory H gives W\H\amd64\Hydra.exe.
                switch (RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X86: return Path.Combine(this.HydraTools32Directory, this.HydraToolName);
                    case Architecture.X64: return Path.Combine(this.HydraTools64Directory, this.HydraToolName);
                    case Architecture.Arm64: return Path.Combine(this.HydraToolsArm64Directory, this.HydraToolName);
                    default: throw new PlatformNotSupportedException($"Not supported architecture {RuntimeInformation.OSArchitecture}");
                }
            }
        }

        /// <summary>
        /// There is no arm64 branch here. A 64-bit OS, Arm64 included, gets the amd64 tool only if
        /// that folder exists at read time. In every other case, including a 32-bit OS, the 86x
        /// path is returned whether or not it exists.
        /// </summary>
        internal string NFApiPath => Environment.Is64BitOperatingSystem && Directory.Exists(this.NetFilterApi64Directory) ? Path.Combine(this.NetFilterApi64Directory, this.NFApiToolName) : Path.Combine(this.NetFilterApi32Directory, this.NFApiToolName);

        internal string OpenVpnExecutablePath
        {
            get
            {
                // Chosen by OS architecture like wg.exe and Hydra.exe, not by process bitness.
                switch (RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X86: return Path.Combine(this.OpenVpn32Directory, this.OpenVpnToolName);
                    case Architecture.X64: return Path.Combine(this.OpenVpn64Directory, this.OpenVpnToolName);
                    case Architecture.Arm64: return Path.Combine(this.OpenVpnArm64Directory, this.OpenVpnToolName);
                    default: throw new PlatformNotSupportedException($"Not supported architecture {RuntimeInformation.OSArchitecture}");
                }
            }
        }

        /// <summary>
        /// Resolves to the same architecture folder as openvpn.exe, so both OpenVPN tools must ship
        /// side by side.
        /// </summary>
        internal string OpenVpnWintunCreatorPath
        {
            get
            {
                switch (RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X86: return Path.Combine(this.OpenVpn32Directory, this.OpenVpnWintunToolName);
                    case Architecture.X64: return Path.Combine(this.OpenVpn64Directory, this.OpenVpnWintunToolName);
                    case Architecture.Arm64: return Path.Combine(this.OpenVpnArm64Directory, this.OpenVpnWintunToolName);
                    default: throw new PlatformNotSupportedException($"Not supported architecture {RuntimeInformation.OSArchitecture}");
                }
            }
        }

        /// <summary>
        /// Initialized from the static default and changed only through
        /// SetApplicationCommonDataPath; every SystemData and ConfigData path below follows it.
        /// </summary>
        internal string ApplicationDataPath { get; private set; } = _DefaltWorkingFolder;

        internal string QuirkFilePath => "";

        /// <summary>
        /// Root for the per-protocol working files (Hydra, OpenVpn, Wireguard) below.
        /// </summary>
        internal string SystemDataPath => Path.Combine(this.ApplicationDataPath, "SystemData");
        
        internal string ConfigRootDataPath => Path.Combine(this.ApplicationDataPath, "ConfigData");

        //Hydra
        internal string HydraIsolatedStoragePath => Path.Combine(this.SystemDataPath, "Hydra");
        internal string HydraLogFolder => Path.Combine(this.SystemDataPath, "hydralog");
        /// <summary>
        /// Example: data root D gives D\SystemData\hydralog\log.log.
        /// </summary>
        internal string HydraLogFullFilePath => Path.Combine(this.HydraLogFolder, "log.log");
        /// <summary>
        /// The level defaults to Trace, but EnableHydraLogs starts false, so nothing is enabled
        /// until the flag is set.
        /// </summary>
        internal Hydra.HydraLogLevel HydraLogLevel { get; set; } = Hydra.HydraLogLevel.Trace;
        internal bool EnableHydraLogs { get; set; } = false;

        //OpenVpn
        internal string OpenVpnDataPath => Path.Combine(this.SystemDataPath, "OpenVpn");

        /// <summary>
        /// The certificate, config, log and auth files all share the single OpenVpn folder under
        /// SystemData.
        /// </summary>
        internal string OpenVpnCertificateFilePath => Path.Combine(this.OpenVpnDataPath, "cert.pem");

        internal string OpenVpnConfigFilePath => Path.Combine(this.OpenVpnDataPath, "client.ovpn");

        internal string OpenVpnLogFilePath => Path.Combine(this.OpenVpnDataPath, "bin.log");

        internal string OpenVpnAuthFilePath => Path.Combine(this.OpenVpnDataPath, "auth.txt");

        //Wireguard
        internal string WireguardDataPath => Path.Combine(this.SystemDataPath, "Wireguard");

        /// <summary>
        /// The config and the log both live in the Wireguard folder under SystemData.
        /// </summary>
        internal string WireguardConfigPath => Path.Combine(this.WireguardDataPath, "client.conf");

        internal string WireguardBinLogPath => Path.Combine(this.WireguardDataPath, "bin.log");

        //ByPass
        internal string DomainByPassFilePath => Path.Combine(this.ConfigRootDataPath, "ByPass.db");
        
        /// <summary>
        /// Shares the base name of ByPass.db and differs only in extension, so the two files sit
        /// side by side in ConfigData.
        /// </summary>
        internal string DomainRouteViaVpnFilePath => Path.Combine(this.ConfigRootDataPath, "ByPass.lock");

        internal string CrashStorageFilePath => Path.Combine(this.ConfigRootDataPath, "Crash.lock");
        
        internal string WintunStorageFilePath => Path.Combine(this.ConfigRootDataPath, "Wintun.lock");

        internal string BackendConfigStorageFilePath => Path.Combine(this.ConfigRootDataPath, "config.json");

        /// <summary>
        /// The leading dot is part of the file name; it is stored next to config.json in
        /// ConfigData.
        /// </summary>
        internal string EncryptedConfigStorageFilePath => Path.Combine(this.ConfigRootDataPath, ".encrypted_config");

        //Fireshield
        internal string FireshieldDataPath => Path.Combine(this.ConfigRootDataPath, "Fireshield");
        /// <summary>
        /// The client and remote Fireshield settings live in one subfolder of ConfigData.
        /// </summary>
        internal string ClientFireshieldConfigPath => Path.Combine(this.FireshieldDataPath, "config.json");
        internal string RemoteFireshieldConfigPath => Path.Combine(this.FireshieldDataPath, "remote_settings.json");

        internal string ReportingDataPath => Path.Combine(this.ConfigRootDataPath, "Diags");

        //Adapter configuration
        internal string AdapterConfigurationPath => Path.Combine(this.ConfigRootDataPath, "Network");

        /// <summary>
        /// A static field, so it is set before any instance exists, and ApplicationDataPath's
        /// initializer can use it despite appearing earlier in the text. Example: a process named
        /// "tunnelsvc" on Windows gives C:\ProgramData\tunnelsvc. GetFileNameWithoutExtension cuts
        /// at the last dot, so a process named "My.Agent" gives "My".
        /// </summary>
        private static readonly string _DefaltWorkingFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
   Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().ProcessName));
        public SdkConfiguration SetBinaryToolsDirectoryLayout(string binaryToolsSubdirectory)
        {
            // Null is the way to reset to the default layout; no existence check is made in that
            // case.
            if (binaryToolsSubdirectory == null)
            {
                this.BinaryToolsDirectoryLayout = Tunnel.BinaryToolsDirectoryLayout.Default;
            }
            else
            {
                // An empty or whitespace name is rejected rather than treated as a reset, since
                // only null means default.
                if (string.IsNullOrWhiteSpace(binaryToolsSubdirectory))
                    throw new ArgumentException("binaryToolsSubdirectory");

                // The folder is checked relative to the current WorkingFolder, so WorkingFolder
                // must be set first. Only this top folder is checked, not the per-architecture
                // folders inside it.
                if (!Directory.Exists(Path.Combine(this.WorkingFolder, binaryToolsSubdirectory)))
                    throw new DirectoryNotFoundException("Unable to detect binary utilities directory in '" + binaryToolsSubdirectory + "' folder");

                this.BinaryToolsDirectoryLayout = new Tunnel.BinaryToolsDirectoryLayout(binaryToolsSubdirectory);
            }
            // Returns the same instance so the setters can be chained.
            return this;
        }

        public SdkConfiguration SetApplicationCommonDataPath(string commonDataPath)
        {
            // Null falls back to the per-process folder under common application data, the same
            // value ApplicationDataPath starts with.
            if (commonDataPath == null)
            {
                commonDataPath = _DefaltWorkingFolder;
            }
            else if (string.IsNullOrWhiteSpace(commonDataPath))
            {
                throw new ArgumentException($"{nameof(commonDataPath)} may not be empty");
            }
            if (!Directory.Exists(commonDataPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(commonDataPath);
            }
            // Prepare runs before the assignment, so if it throws, ApplicationDataPath keeps its
            // previous value and every derived path stays unchanged.
            DataDirectory.Prepare(commonDataPath);
            this.ApplicationDataPath = commonDataPath;
            return this;
        }

    }
}
