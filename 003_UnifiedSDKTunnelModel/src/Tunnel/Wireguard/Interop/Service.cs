/*
 * Manages a tunnel's Windows service through the Service Control Manager. Remove stops the service
 * and deletes it, optionally waiting up to 180 s for the stop. EnsureServiceStarted starts the
 * service and polls up to 30 times for it to run. Both open the manager and the service with full
 * access and close every handle they open in finally blocks. GetAdapter names the adapter after
 * the config file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Interop;
using static UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop.Win32;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop
{
	partial class Service
	{
		internal const string LongName = "WireGuard tunnel";

		internal const string Description = "WireGuard tunnel";

		public static Adapter GetAdapter(string configFile)
		{
			// For a config path ending in tunnel.conf, the adapter name is tunnel.
			return new Adapter(Path.GetFileNameWithoutExtension(configFile));
		}

		public static void Remove(ServiceConfiguration serviceCfg, bool waitForStop)
		{
			// A null configuration, or one without a ShortName, falls back to LongName as the
			// service name.
			var shortName = serviceCfg?.ShortName ?? LongName;
			Remove(shortName, waitForStop);
		}

		public static void Remove(string shortName, bool waitForStop)
		{
			IntPtr scm = UnsafeNativeMethods.OpenSCManager(null, null, ScmAccessRights.AllAccess);
			if (scm == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			try
			{
				IntPtr service = UnsafeNativeMethods.OpenService(scm, shortName, ServiceAccessRights.AllAccess);
				// If the service cannot be opened, for example because it does not exist, Remove
				// returns without error.
				if (service == IntPtr.Zero)
					return;
				try
				{
					ServiceStatus status = new ServiceStatus();
					UnsafeNativeMethods.QueryServiceStatus(service, ref status);
					if (status.DWCurrentState != ServiceState.Stopped)
					{
						UnsafeNativeMethods.ControlService(service, ServiceControl.Stop, ref status);
						// With waitForStop, this polls once a second for at most 180 tries and
						// stops early if a status query fails; the service is deleted afterwards
						// either way.
						for (int i = 0; waitForStop && i < 180 && UnsafeNativeMethods.QueryServiceStatus(service, ref status) && status.DWCurrentState != ServiceState.Stopped; ++i)
							Thread.Sleep(1000);
					}
					UnsafeNativeMethods.DeleteService(service);
				}
				finally
				{
					UnsafeNativeMethods.CloseServiceHandle(service);
				}
			}
			finally
			{
				UnsafeNativeMethods.CloseServiceHandle(scm);
			}
		}
			/// <summary>
		/// Starts the service unless it runs already and waits at most about 30 s for it to run.
		/// </summary>
		public static void EnsureServiceStarted(string shortName, ILogger logger)
		{
			IntPtr scm = UnsafeNativeMethods.OpenSCManager(null, null, ScmAccessRights.AllAccess);
			if (scm == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			try
			{
				IntPtr service = UnsafeNativeMethods.OpenService(scm, shortName, ServiceAccessRights.AllAccess);
				if (service == IntPtr.Zero)
					throw new Win32Exception(Marshal.GetLastWin32Error());
				try
				{
					ServiceStatus status = new ServiceStatus();
					if (UnsafeNativeMethods.QueryServiceStatus(service, ref status) && status.DWCurrentState == ServiceState.Running)
						return;
					logger.LogDebug($"Starting service '{shortName}'.");
					// A service already in StartPending is not started again; the loop below just
					// waits for it.
					if (status.DWCurrentState != ServiceState.StartPending && !UnsafeNativeMethods.StartService(service, 0, null))
						throw new Win32Exception(Marshal.GetLastWin32Error());
					// Waits at most 30 one-second intervals and returns without error even if the
					// service never reaches Running.
					for (int i = 0; i < 30 && UnsafeNativeMethods.QueryServiceStatus(service, ref status) && status.DWCurrentState != ServiceState.Running; ++i)
						Thread.Sleep(1000);
				}
				finally
				{
					UnsafeNativeMethods.CloseServiceHandle(service);
				}
			}
			finally
			{
				UnsafeNativeMethods.CloseServiceHandle(scm);
			}
		}
	}
}
