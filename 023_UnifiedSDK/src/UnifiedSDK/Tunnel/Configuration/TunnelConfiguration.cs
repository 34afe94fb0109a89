/*
 * Holds the tunnel's settings and builds file system paths for bundled tools, configuration and
 * logs from two roots: WorkingFolder for the tool trees and ApplicationCommonDataPath for shared
 * data. Every path property is recomputed on each read and never cached, so changing a root or a
 * tool name moves every path built from it. Tool and library names start from values set in the
 * constructor and can be overridden, while the IPsec adapter name and Hydra log file name stay
 * fixed. Several executable paths choose a 64-bit or 32-bit folder by probing the disk on each
 * access.
 */
using System;
using System.IO;
using System.Reflection;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;
using UnifiedSDK.Tunnel.Network;
using UnifiedSDK.Tunnel.Runtime;
using UnifiedSDK.Tunnel.Strings;
namespace UnifiedSDK.Tunnel.Configuration
{
	internal class TunnelConfiguration
	{
		private string workingFolder;
		/// <summary>
		/// Capped at 60 seconds by the RpcReadyTimeout setter; the constructor writes the field
		/// directly with that same value.
		/// </summary>
		private TimeSpan rpcReadyTimeout;
		private readonly string ipsecAdapterName;
		private string wireguardLibraryName;
		private string wireguardTunnelLibraryName;
		private string wireguardToolName;
		private string wireguardServiceName;
		private string nfApiToolName;
		private string hydraToolName;
		private string openVpnToolName;
		private string openVpnWintunToolName;
		private bool enableHydraLogs;
		private string applicationCommonDataPath;
		private readonly string hydraLogFileName;
		private HydraLogLevel hydraLogLevel;
		/// <summary>
		/// Static and evaluated through NetworkHelper on every read, so the result is not cached
		/// and can change while the process runs.
		/// </summary>
		internal static bool IPV6ENABLED => NetworkHelper.IsIpv6Enabled();
		internal string IPsecAdapterName => ipsecAdapterName;
		internal string WorkingFolder
		{
			get
			{
				// A null field falls back to the application's base directory, so assigning null
				// restores the default rather than leaving the root unset.
				return workingFolder ?? Path.GetFullPath(AppContext.BaseDirectory);
			}
			set
			{
				workingFolder = value;
			}
		}
		/// <summary>
		/// All tool directories share one first subfolder under WorkingFolder; the OpenVpn and
		/// Wireguard trees reuse the same 32-bit and 64-bit leaf names.
		/// </summary>
		internal string OpenVpn32Directory => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3142), ProtectedStrings.Get(3160));
		internal string OpenVpn64Directory => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3142), ProtectedStrings.Get(3170));
		internal string HydraTools32Directory => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3180), ProtectedStrings.Get(3194));
		internal string HydraTools64Directory => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3180), ProtectedStrings.Get(3210));
		/// <summary>
		/// The Wireguard config file and binary log sit in the same Wireguard folder as its 32-bit
		/// and 64-bit tool subfolders.
		/// </summary>
		internal string WireguardConfigPath => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3226), ProtectedStrings.Get(3248));
		internal string WireguardBinLogPath => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3226), ProtectedStrings.Get(3274));
		internal string WireguardTools32Directory => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3226), ProtectedStrings.Get(3160));
		internal string WireguardTools64Directory => Path.Combine(WorkingFolder, ProtectedStrings.Get(3118), ProtectedStrings.Get(3226), ProtectedStrings.Get(3170));
		internal string WireguardLibraryPath
		{
			get
			{
				// This follows the process's bitness, as the library loads into it, and does not
				// check that the 64-bit folder exists.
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
				// Uses the same process-bitness rule as WireguardLibraryPath, so both libraries
				// resolve to one folder.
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
				// Unlike the two library paths, this follows the operating system's bitness, so a
				// 32-bit process on 64-bit Windows still gets the 64-bit tool; no existence check
				// is made.
				if (Environment.Is64BitOperatingSystem)
				{
					return Path.Combine(WireguardTools64Directory, WireguardToolName);
				}
				return Path.Combine(WireguardTools32Directory, WireguardToolName);
			}
		}
		internal string WireguardLibraryName
		{
			get
			{
				return wireguardLibraryName;
			}
			set
			{
				wireguardLibraryName = value;
			}
		}
		internal string WireguardTunnelLibraryName
		{
			get
			{
				return wireguardTunnelLibraryName;
			}
			set
			{
				wireguardTunnelLibraryName = value;
			}
		}
		internal string WireguardToolName
		{
			get
			{
				return wireguardToolName;
			}
			set
			{
				wireguardToolName = value;
			}
		}
		internal string WireguardServiceName
		{
			get
			{
				return wireguardServiceName;
			}
			set
			{
				wireguardServiceName = value;
			}
		}
		internal string NFApiToolName
		{
			get
			{
				return nfApiToolName;
			}
			set
			{
				nfApiToolName = value;
			}
		}
		internal string HydraToolName
		{
			get
			{
				return hydraToolName;
			}
			set
			{
				hydraToolName = value;
			}
		}
		internal string OpenVpnToolName
		{
			get
			{
				return openVpnToolName;
			}
			set
			{
				openVpnToolName = value;
			}
		}
		internal string OpenVpnWintunToolName
		{
			get
			{
				return openVpnWintunToolName;
			}
			set
			{
				openVpnWintunToolName = value;
			}
		}
		internal string SystemSpecifiedToolFolder
		{
			get
			{
				// The 64-bit folder is chosen only when the OS is 64-bit and the folder exists, so
				// a 64-bit machine with only 32-bit tools falls back to them. Each read touches
				// the disk.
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
				// Repeats the SystemSpecifiedToolFolder test, placing this tool beside the Hydra
				// executable.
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
				// Same disk-probing fallback as the Hydra folder, applied to both OpenVpn tools.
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
		internal bool EnableHydraLogs
		{
			get
			{
				return enableHydraLogs;
			}
			set
			{
				enableHydraLogs = value;
			}
		}
		internal string ApplicationCommonDataPath
		{
			get
			{
				return applicationCommonDataPath;
			}
			set
			{
				applicationCommonDataPath = value;
			}
		}
		/// <summary>
		/// These paths follow ApplicationCommonDataPath; if it is set to null, Path.Combine throws
		/// ArgumentNullException on read.
		/// </summary>
		internal string DomainByPassFile => Path.Combine(ApplicationCommonDataPath, ProtectedStrings.Get(3292));
		internal string WintunStoragePath => Path.Combine(ApplicationCommonDataPath, ProtectedStrings.Get(3318));
		internal string ProvideConfigFile => Path.Combine(ApplicationCommonDataPath, ProtectedStrings.Get(3346));
		internal string WriteRootCommonDataPath => Path.Combine(ApplicationCommonDataPath, ProtectedStrings.Get(3370));
		/// <summary>
		/// Isolated storage and the Hydra log folder nest one level deeper, under
		/// WriteRootCommonDataPath.
		/// </summary>
		internal string IsolatedStoragePath => Path.Combine(WriteRootCommonDataPath, ProtectedStrings.Get(3386));
		internal string HydraLogFolder => Path.Combine(WriteRootCommonDataPath, ProtectedStrings.Get(3400));
		internal string HydraLogFileName => hydraLogFileName;
		internal string HydraLogFullFilePath => Path.Combine(HydraLogFolder, HydraLogFileName);
		internal HydraLogLevel HydraLogLevel
		{
			get
			{
				return hydraLogLevel;
			}
			set
			{
				hydraLogLevel = value;
			}
		}
		internal TimeSpan RpcReadyTimeout
		{
			get
			{
				return rpcReadyTimeout;
			}
			set
			{
				// Caps the value at 60 seconds: 90 s is stored as 60 s, while 30 s is kept. Values
				// at or below the cap, including zero or negative spans, pass through unchanged.
				rpcReadyTimeout = ((value.TotalMilliseconds > 60000.0) ? TimeSpan.FromMilliseconds(60000.0) : value);
			}
		}
		public TunnelConfiguration()
		{
			// Runs first, ahead of every ProtectedStrings lookup below.
			ModuleInitializer.EnsureInitialized();
			rpcReadyTimeout = TimeSpan.FromSeconds(60.0);
			ipsecAdapterName = ProtectedStrings.Get(3412);
			wireguardLibraryName = ProtectedStrings.Get(3440);
			wireguardTunnelLibraryName = ProtectedStrings.Get(3470);
			wireguardToolName = ProtectedStrings.Get(3494);
			wireguardServiceName = ProtectedStrings.Get(3524);
			nfApiToolName = ProtectedStrings.Get(3560);
			hydraToolName = ProtectedStrings.Get(3582);
			openVpnToolName = ProtectedStrings.Get(3604);
			openVpnWintunToolName = ProtectedStrings.Get(3630);
			// Default data root is the machine-wide common application data folder plus the simple
			// name of the assembly holding this class, which may differ from the host executable's
			// name.
			applicationCommonDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Assembly.GetExecutingAssembly().GetName().Name);
			hydraLogFileName = ProtectedStrings.Get(3658);
		}
	}
}
