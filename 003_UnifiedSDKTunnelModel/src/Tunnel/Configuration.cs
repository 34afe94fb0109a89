/*
 * Holds the tunnel layer's settings: native tool and library file names, the folders they are
 * expected in, data and log paths, Hydra log options and the RPC ready timeout. Most paths are
 * computed on every read from two roots: WorkingFolder for the bundled tools and
 * ApplicationCommonDataPath for data and logs. Changing a root therefore moves every path derived
 * from it. Tool paths pick a 32- or 64-bit folder from process or operating system bitness, and
 * several also check on disk whether the 64-bit folder exists.
 */
using System;
using System.IO;
using System.Reflection;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;
namespace UnifiedSDK.Tunnel.Model.Tunnel
{
	internal class Configuration
	{
		private string workingFolder;

		/// <summary>
		/// The same 60000 ms (60 s) ceiling that the RpcReadyTimeout setter applies, written there
		/// as a literal.
		/// </summary>
		internal const double MAXRPCTIMEOUT = 60000.0;

		/// <summary>
		/// The 60 s default equals the ceiling, so the default is never clamped.
		/// </summary>
		private TimeSpan rpcReadyTimeout = TimeSpan.FromSeconds(60.0);

		/// <summary>
		/// Queried again on every access, so a change in the network setup shows on the next read.
		/// </summary>
		internal static bool IPV6ENABLED => NetworkInterfaceCatalog.IsIPv6Enabled();

		internal string WorkingFolder
		{
			get
			{
				// When no folder was set, or null was set, this falls back to the application's
				// base directory made absolute; the result is not cached.
				return workingFolder ?? Path.GetFullPath(AppContext.BaseDirectory);
			}
			set
			{
				workingFolder = value;
			}
		}

		internal string WireguardLibraryName { get; set; } = "wireguard.dll";


		internal string WireguardTunnelLibraryName { get; set; } = "tunnel.dll";


		internal string WireguardToolName { get; set; } = "wireguard.exe";


		internal string WireguardServiceName { get; set; } = "WireGuard$tunnel";


		internal string NFApiToolName { get; set; } = "nfapi.dll";


		internal string HydraToolName { get; set; } = "hydra.exe";


		internal string OpenVpnToolName { get; set; } = "openvpn.exe";


		internal string OpenVpnWintunToolName { get; set; } = "wintun_c.exe";


		/// <summary>
		/// With WorkingFolder W this yields W\Executable\OpenVpn\x86; the properties below are
		/// built the same way from WorkingFolder, a tool folder and an architecture folder.
		/// </summary>
		internal string OpenVpn32Directory => Path.Combine(WorkingFolder, "Executable", "OpenVpn", "x86");

		internal string OpenVpn64Directory => Path.Combine(WorkingFolder, "Executable", "OpenVpn", "x64");

		/// <summary>
		/// Hydra uses the folder names x32bit and x64bit, unlike the x86 and x64 used for OpenVpn
		/// and Wireguard.
		/// </summary>
		internal string HydraTools32Directory => Path.Combine(WorkingFolder, "Executable", "Hydra", "x32bit");

		internal string HydraTools64Directory => Path.Combine(WorkingFolder, "Executable", "Hydra", "x64bit");

		/// <summary>
		/// The config and log file sit in the Wireguard folder itself, which both architectures
		/// share.
		/// </summary>
		internal string WireguardConfigPath => Path.Combine(WorkingFolder, "Executable", "Wireguard", "tunnel.conf");

		internal string WireguardBinLogPath => Path.Combine(WorkingFolder, "Executable", "Wireguard", "log.bin");

		internal string WireguardTools32Directory => Path.Combine(WorkingFolder, "Executable", "Wireguard", "x86");

		internal string WireguardTools64Directory => Path.Combine(WorkingFolder, "Executable", "Wireguard", "x64");

		internal string WireguardLibraryPath
		{
			get
			{
				// Wireguard picks 32- or 64-bit from the bitness of this process, which loads its
				// libraries, and never checks that the folder exists. Hydra and OpenVpn below fall
				// back to the 32-bit folder when the 64-bit one is missing.
				if (!Environment.Is64BitProcess)
				{
					return Path.Combine(WireguardTools32Directory, WireguardLibraryName);
				}
				return Path.Combine(WireguardTools64Directory, WireguardLibraryName);
			}
		}

		internal string WireguardTunnelLibraryPath
		{
			get
			{
				if (!Environment.Is64BitProcess)
				{
					return Path.Combine(WireguardTools32Directory, WireguardTunnelLibraryName);
				}
				return Path.Combine(WireguardTools64Directory, WireguardTunnelLibraryName);
			}
		}

		internal string WireguardExecutable
		{
			get
			{
				// Unlike the two library paths, the executable follows the operating system's
				// bitness, so a 32-bit process on 64-bit Windows gets the x64 tool but the x86
				// libraries.
				if (!Environment.Is64BitOperatingSystem)
				{
					return Path.Combine(WireguardTools32Directory, WireguardToolName);
				}
				return Path.Combine(WireguardTools64Directory, WireguardToolName);
			}
		}

		internal string SystemSpecifiedToolFolder
		{
			get
			{
				// The 64-bit folder is chosen only on a 64-bit system where that folder exists;
				// otherwise x32bit is returned without checking that it exists. Directory.Exists
				// runs on every read.
				if (Environment.Is64BitOperatingSystem && HydraTools64Directory != null && Directory.Exists(HydraTools64Directory))
				{
					return HydraTools64Directory;
				}
				return HydraTools32Directory;
			}
		}

		internal string HydraExecutable => Path.Combine(SystemSpecifiedToolFolder, HydraToolName);

		internal string NFApiPath
		{
			get
			{
				// Repeats the SystemSpecifiedToolFolder test, so nfapi.dll is looked up by the
				// same rule as hydra.exe.
				if (Environment.Is64BitOperatingSystem && HydraTools64Directory != null && Directory.Exists(HydraTools64Directory))
				{
					return Path.Combine(HydraTools64Directory, NFApiToolName);
				}
				return Path.Combine(HydraTools32Directory, NFApiToolName);
			}
		}

		internal string OpenVpnExecutable
		{
			get
			{
				// Same fallback as the Hydra folder: x64 only when the system is 64-bit and that
				// folder exists, otherwise x86.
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

		internal bool EnableHydraLogs { get; set; }

		/// <summary>
		/// Computed once, when the object is built, from the machine-wide application data folder
		/// plus the executing assembly's name. Setting it moves every data and log path below.
		/// </summary>
		internal string ApplicationCommonDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Assembly.GetExecutingAssembly().GetName().Name);


		internal string DomainByPassFile => Path.Combine(ApplicationCommonDataPath, "domains.xml");

		internal string ProvideConfigFile => Path.Combine(ApplicationCommonDataPath, "config.xml");

		internal string WriteRootCommonDataPath => Path.Combine(ApplicationCommonDataPath, "system");

		internal string IsolatedStoragePath => Path.Combine(WriteRootCommonDataPath, "melrador");

		internal string HydraLogFolder => Path.Combine(WriteRootCommonDataPath, "logs");

		internal string HydraLogFileName { get; } = "hydra.log";


		/// <summary>
		/// With the defaults this is ApplicationCommonDataPath\system\logs\hydra.log.
		/// </summary>
		internal string HydraLogFullFilePath => Path.Combine(HydraLogFolder, HydraLogFileName);

		internal HydraLogLevel HydraLogLevel { get; set; }

		internal TimeSpan RpcReadyTimeout
		{
			get
			{
				return rpcReadyTimeout;
			}
			set
			{
				// Values above 60000 ms are clamped: setting 90 s stores 60 s, while 30 s is kept;
				// zero and negative values are stored as given.
				rpcReadyTimeout = ((value.TotalMilliseconds > 60000.0) ? TimeSpan.FromMilliseconds(60000.0) : value);
			}
		}
	}
}
