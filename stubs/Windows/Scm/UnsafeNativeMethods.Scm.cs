// Stand-in for the Service Control Manager API (advapi32.dll): OpenSCManager, CreateService,
// OpenService, StartService, QueryServiceStatus, ControlService, DeleteService and CloseServiceHandle
// over an in-memory service database (name -> state) and handle table, as the SCM
// keeps them.
using System.Runtime.InteropServices;
using static UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop.Win32;

namespace UnifiedSDK.Tunnel.Model.Interop;

internal static partial class UnsafeNativeMethods
{
    private const int ErrorServiceAlreadyRunning = 1056;
    private const int ErrorServiceDoesNotExist = 1060;
    private const int ErrorServiceExists = 1073;
    private const int ErrorServiceNotActive = 1062;
    private const int ErrorServiceMarkedForDelete = 1072;

    private sealed class ScmService
    {

        internal ServiceState State { get; set; } = ServiceState.Stopped;

        internal bool MarkedForDelete { get; set; }
    }

    private static readonly object ScmSync = new();
    private static readonly Dictionary<string, ScmService> ScmServices = new(StringComparer.OrdinalIgnoreCase);

    // Handle -> service name; the manager's own handles map to null.
    private static readonly Dictionary<IntPtr, string?> ScmHandles = new();
    private static long nextScmHandle = 0x5C000;

    /// <summary>
    /// Arguments are ignored and a manager handle is always granted, while the real call checks the
    /// requested rights and can fail.
    /// </summary>
    internal static IntPtr OpenSCManager(string? machineName, string? databaseName, ScmAccessRights desiredAccess)
    {
        lock (ScmSync)
        {
            var handle = (IntPtr)(++nextScmHandle);
            ScmHandles.Add(handle, null);
            return handle;
        }
    }

    /// <summary>
    /// Only the service name is kept here, and the binary path, start type, account and other
    /// settings are dropped, unlike the real SCM, which stores them.
    /// </summary>
    internal static IntPtr CreateService(IntPtr hSCManager, string serviceName, string displayName, ServiceAccessRights desiredAccess, ServiceType serviceType, ServiceStartType startType, ServiceError errorControl, string binaryPathName, string? loadOrderGroup, IntPtr tagId, string? dependencies, string? serviceStartName, string? password)
    {
        lock (ScmSync)
        {
            if (!ScmHandles.TryGetValue(hSCManager, out var manager) || manager != null)
                return Fail(Win32Error.ERROR_INVALID_HANDLE);
            if (ScmServices.TryGetValue(serviceName, out var existing))
                return Fail(existing.MarkedForDelete ? ErrorServiceMarkedForDelete : ErrorServiceExists);
            ScmServices.Add(serviceName, new ScmService());
            var handle = (IntPtr)(++nextScmHandle);
            ScmHandles.Add(handle, serviceName);
            return handle;
        }
    }

    /// <summary>
    /// The state becomes Running at once and nothing is launched, whereas the real SCM starts the
    /// service binary, which passes through a start-pending state.
    /// </summary>
    internal static bool StartService(IntPtr hService, int numServiceArgs, string[]? serviceArgVectors)
    {
        lock (ScmSync)
        {
            if (GetService(hService) is not { } service)
                return false;
            if (service.State == ServiceState.Running)
            {
                Marshal.SetLastPInvokeError(ErrorServiceAlreadyRunning);
                return false;
            }

            service.State = ServiceState.Running;
            return true;
        }
    }

    internal static IntPtr OpenService(IntPtr hSCManager, string serviceName, ServiceAccessRights desiredAccess)
    {
        lock (ScmSync)
        {
            if (!ScmHandles.TryGetValue(hSCManager, out var manager) || manager != null)
                return Fail(Win32Error.ERROR_INVALID_HANDLE);
            if (!ScmServices.TryGetValue(serviceName, out var service))
                return Fail(ErrorServiceDoesNotExist);
            if (service.MarkedForDelete)
                return Fail(ErrorServiceMarkedForDelete);
            var handle = (IntPtr)(++nextScmHandle);
            ScmHandles.Add(handle, serviceName);
            return handle;
        }
    }

    internal static bool QueryServiceStatus(IntPtr hService, ref ServiceStatus serviceStatus)
    {
        lock (ScmSync)
        {
            if (GetService(hService) is not { } service)
                return false;
            serviceStatus.DWCurrentState = service.State;
            return true;
        }
    }

    /// <summary>
    /// Only Stop has an effect, and it takes effect at once, whereas the real SCM passes controls
    /// to the service, which reports stop-pending first.
    /// </summary>
    internal static bool ControlService(IntPtr hService, ServiceControl control, ref ServiceStatus serviceStatus)
    {
        lock (ScmSync)
        {
            if (GetService(hService) is not { } service)
                return false;
            if (control == ServiceControl.Stop)
            {
                if (service.State == ServiceState.Stopped)
                {
                    Marshal.SetLastPInvokeError(ErrorServiceNotActive);
                    return false;
                }

                service.State = ServiceState.Stopped;
            }

            serviceStatus.DWCurrentState = service.State;
            return true;
        }
    }

    internal static bool DeleteService(IntPtr hService)
    {
        lock (ScmSync)
        {
            if (GetService(hService) is not { } service)
                return false;
            if (service.MarkedForDelete)
            {
                Marshal.SetLastPInvokeError(ErrorServiceMarkedForDelete);
                return false;
            }

            // The service goes once the last handle to it is closed.
            service.MarkedForDelete = true;
            RemoveDeleted();
            return true;
        }
    }

    internal static bool CloseServiceHandle(IntPtr hSCObject)
    {
        lock (ScmSync)
        {
            if (!ScmHandles.Remove(hSCObject))
            {
                Marshal.SetLastPInvokeError(Win32Error.ERROR_INVALID_HANDLE);
                return false;
            }

            RemoveDeleted();
            return true;
        }
    }

    private static ScmService? GetService(IntPtr hService)
    {
        if (ScmHandles.TryGetValue(hService, out var name) && name != null && ScmServices.TryGetValue(name, out var service))
            return service;
        Marshal.SetLastPInvokeError(Win32Error.ERROR_INVALID_HANDLE);
        return null;
    }

    private static void RemoveDeleted()
    {
        foreach (var (name, _) in ScmServices.Where(p => p.Value.MarkedForDelete && !ScmHandles.ContainsValue(p.Key)).ToList())
            ScmServices.Remove(name);
    }

    private static IntPtr Fail(int error)
    {
        Marshal.SetLastPInvokeError(error);
        return IntPtr.Zero;
    }
}
