/*
 * Installs and removes a Windows service through the Service Control Manager by P/Invoke. Install
 * opens the manager, then stops and deletes any service already registered under the configured
 * name. It creates the service again as a demand-start own-process service whose command line
 * carries the executable path, a short name and the calling process id, sets its SID type and
 * description, and starts it. Uninstall stops the named service, optionally waits for it, and
 * deletes it. Opened handles are closed in finally blocks, and Win32 failures surface as
 * Win32Exception with the last error code.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

using UnifiedSDK.Strings;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Services
{
    internal class ServiceInstaller
    {
        /// <summary>
        /// Derives the service name from the executable's file name without extension, so a path
        /// like dir\agent.exe yields agent.
        /// </summary>
        public static TunnelService FromExecutablePath(string exePath)
        {
            return new TunnelService(Path.GetFileNameWithoutExtension(exePath));
        }

        public static void Install(
            string shortName, string exePath, UnifiedSDK.Tunnel.Model.Tunnel.ServiceConfiguration serviceConfiguration)

        {
            // The registered name comes from the configuration and falls back to a fixed table
            // string, while the shortName parameter only feeds the command line built below.
            string serviceName = serviceConfiguration.ShortName ?? StringTable.Get(8224);
            string srvPath = exePath;
            // The formatted string becomes the service's binary path, so the service process gets
            // these three values on its command line, including the installer's own process id.
            string args = string.Format(StringTable.Get(8260), srvPath, shortName, Process.GetCurrentProcess().Id);
            IntPtr scm = UnsafeNativeMethods.OpenSCManager(null, null, ServiceNative.ScmAccessRights.SC_MANAGER_ALL_ACCESS);
            if (scm == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                // A zero handle here means no service could be opened under that name, so only
                // creation follows.
                IntPtr service = UnsafeNativeMethods.OpenService(scm, serviceName, ServiceNative.ServiceAccessRights.SERVICE_ALL_ACCESS);
                if (service != IntPtr.Zero)
                {
                    var status = new ServiceNative.ServiceStatus();
                    UnsafeNativeMethods.QueryServiceStatus(service, ref status);
                    if (status.CurrentState != ServiceNative.ServiceState.SERVICE_STOPPED)
                    {

                        UnsafeNativeMethods.ControlService(service, ServiceNative.ServiceControl.SERVICE_CONTROL_STOP, ref status);
                        // Polls once a second up to 180 times, about three minutes, and stops
                        // early when the service reports stopped or the status query fails.
                        for (int i = 0; i < 180; i++)
                        {
                            if (!UnsafeNativeMethods.QueryServiceStatus(service, ref status) || status.CurrentState == ServiceNative.ServiceState.SERVICE_STOPPED)
                            {
                                break;
                            }
                            Thread.Sleep(1000);
                        }
                    }
                    // Deletion is requested after the stop wait, and the handle is then closed and
                    // zeroed so that the creation step below runs.
                    UnsafeNativeMethods.DeleteService(service);
                    UnsafeNativeMethods.CloseServiceHandle(service);
                    service = IntPtr.Zero;
                }

                if (service == IntPtr.Zero)
                {
                    // Creation runs on every call, whether or not a service existed before, and a
                    // null start account makes the service run as LocalSystem.
                    service = UnsafeNativeMethods.CreateService(
                       scm,
                       serviceName,
                       serviceConfiguration.LongName ?? StringTable.Get(8224),
                       ServiceNative.ServiceAccessRights.SERVICE_ALL_ACCESS,
                       ServiceNative.ServiceType.SERVICE_WIN32_OWN_PROCESS,
                       ServiceNative.ServiceStartType.SERVICE_DEMAND_START,
                       ServiceNative.ServiceErrorControl.SERVICE_ERROR_NORMAL,
                       args,
                       null,
                       IntPtr.Zero,
                       StringTable.Get(8294),
                       null,
                       null);
                }

                if (service == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                try
                {
                    // The SID type is set before StartService so that the unrestricted service SID
                    // applies to this run, and any failure here throws while the finally still
                    // closes the handle.
                    var msg = ServiceNative.ServiceSidType.SERVICE_SID_TYPE_UNRESTRICTED;
                    if (!UnsafeNativeMethods.ChangeServiceConfig2(service, ServiceNative.ServiceConfigInfoLevel.SERVICE_CONFIG_SERVICE_SID_INFO, ref msg))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // A null description falls back to the same table string used for the names.
                    var description = new ServiceNative.ServiceDescription {
                        Description = serviceConfiguration.Description ?? StringTable.Get(8224)
                    };
                    if (!UnsafeNativeMethods.ChangeServiceConfig2(service, ServiceNative.ServiceConfigInfoLevel.SERVICE_CONFIG_DESCRIPTION, ref description))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }

                    if (!UnsafeNativeMethods.StartService(service, 0, null))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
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

        public static void Uninstall(UnifiedSDK.Tunnel.Model.Tunnel.ServiceConfiguration serviceConfiguration, bool waitForExit)
        {
            // A null configuration or short name resolves to the same fallback name that Install
            // uses.
            Uninstall(serviceConfiguration?.ShortName ?? StringTable.Get(8224), waitForExit);
        }
        public static void Uninstall(string shortServiceName, bool waitForExit)
        {
            IntPtr scm = UnsafeNativeMethods.OpenSCManager(null, null, ServiceNative.ScmAccessRights.SC_MANAGER_ALL_ACCESS);
            if (scm == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                IntPtr service = UnsafeNativeMethods.OpenService(scm, shortServiceName, ServiceNative.ServiceAccessRights.SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                {
                    // A service that cannot be opened, whether it is absent or inaccessible, is
                    // treated as already uninstalled.
                    return;
                }

                try
                {
                    var status = new ServiceNative.ServiceStatus();
                    UnsafeNativeMethods.QueryServiceStatus(service, ref status);
                    if (status.CurrentState != ServiceNative.ServiceState.SERVICE_STOPPED)
                    {

                        UnsafeNativeMethods.ControlService(service, ServiceNative.ServiceControl.SERVICE_CONTROL_STOP, ref status);
                        // With waitForExit false the loop never runs, so the stop is requested and
                        // deletion issued without waiting.
                        for (int i = 0; waitForExit && i < 180; i++)
                        {
                            if (!UnsafeNativeMethods.QueryServiceStatus(service, ref status) || status.CurrentState == ServiceNative.ServiceState.SERVICE_STOPPED)
                            {
                                break;
                            }
                            Thread.Sleep(1000);
                        }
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
    }
}
