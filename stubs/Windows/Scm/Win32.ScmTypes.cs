// Stand-in for the service control types of the WireGuard embeddable tunnel library's Win32 class
// (SERVICE_STATUS, SC_MANAGER/SERVICE access rights, service states and controls) as the SCM calls use them.
namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

internal static partial class Win32
{
    [Flags]
    internal enum ScmAccessRights : uint
    {
        AllAccess = 0xF003F,
    }

    [Flags]
    internal enum ServiceAccessRights : uint
    {
        AllAccess = 0xF01FF,
    }

    internal enum ServiceState : uint
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
    }

    internal enum ServiceControl : uint
    {
        Stop = 1,
    }

    internal struct ServiceStatus
    {
        public ServiceState DWCurrentState;
    }
}
