// Stand-in for the Win32 service types of the WireGuard embeddable tunnel library (its Win32
// class): the service control manager rights, states, controls and SERVICE_STATUS the SCM calls
// take.
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

internal static class Win32
{
    [Flags]
    internal enum ScmAccessRights : uint
    {
        AllAccess = 0xF003F
    }

    [Flags]
    internal enum ServiceAccessRights : uint
    {
        AllAccess = 0xF01FF
    }

    internal enum ServiceType : uint
    {
        Win32OwnProcess = 0x10
    }

    internal enum ServiceStartType : uint
    {
        Demand = 3
    }

    internal enum ServiceError : uint
    {
        Normal = 1
    }

    internal enum ServiceState : uint
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4
    }

    internal enum ServiceControl : uint
    {
        Stop = 1
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ServiceStatus
    {
        internal ServiceType DWServiceType;
        internal ServiceState DWCurrentState;
        internal uint DWControlsAccepted;
        internal uint DWWin32ExitCode;
        internal uint DWServiceSpecificExitCode;
        internal uint DWCheckPoint;
        internal uint DWWaitHint;
    }
}
