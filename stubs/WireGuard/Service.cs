// Stand-in for Service.Add of the WireGuard embeddable tunnel library: installs and starts the
// Windows service that runs the tunnel (exe /service config, on tunnel.dll) through the service
// control manager, which keeps the registration; the started service brings the adapter named
// after the configuration file up and logs to log.bin next to the configuration.
using System.ComponentModel;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Interop;
using static UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop.Win32;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

partial class Service
{
    public static string Add(string configFile, string exePath, string tunnelLibraryPath, ServiceConfiguration serviceCfg)
    {
        var shortName = serviceCfg?.ShortName ?? LongName;
        var pathAndArgs = $"\"{exePath}\" /service \"{configFile}\" \"{tunnelLibraryPath}\" {Environment.ProcessId}";
        Remove(shortName, true);
        var scm = UnsafeNativeMethods.OpenSCManager(null, null, ScmAccessRights.AllAccess);
        if (scm == IntPtr.Zero)
            throw new Win32Exception(Marshal.GetLastWin32Error());
        try
        {
            var service = UnsafeNativeMethods.CreateService(scm, shortName, serviceCfg?.LongName ?? LongName, ServiceAccessRights.AllAccess,
                ServiceType.Win32OwnProcess, ServiceStartType.Demand, ServiceError.Normal, pathAndArgs, null, IntPtr.Zero, "Nsi\0TcpIp\0", null, null);
            if (service == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                if (!UnsafeNativeMethods.StartService(service, 0, null))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                // What tunnel.dll does once the service runs.
                Adapter.Create(Path.GetFileNameWithoutExtension(configFile), shortName, File.ReadAllText(configFile));
                RingLogger.Write(Path.Combine(Path.GetDirectoryName(configFile)!, "log.bin"), $"[TUN] [{Path.GetFileNameWithoutExtension(configFile)}] Interface up");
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
        return shortName;
    }
}
