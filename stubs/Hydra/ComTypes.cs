// Stand-in for the Hydra COM contract (the Foundation.ExtProc.Hydra.ComTypes interop types of
// hydra.exe's type library): the tunnel manager hydra.exe registers in the Running Object Table,
// the controller callbacks it calls back on, and the types both pass. Members the callers use only.
using System.Runtime.InteropServices;

// The type library's GUID (MelraDorContext reads it from the assembly that holds ITunnelManager).
[assembly: Guid("6f1b3a52-8c1e-4d7a-9b0e-2f5c6d3e4a00")]

namespace Foundation.ExtProc.Hydra.ComTypes;

/// <summary>
/// Tunnel states reported through ITunnelController.NotifyState; named as the Core OperationalState
/// (SdkExtensions maps them by name).
/// </summary>
public enum TunnelState
{
    TunnelIdle,
    TunnelConnecting,
    TunnelConnected,
    TunnelDisconnected
}

/// <summary>
/// Hydra error codes; numbered as the Core OperationalError (SdkExtensions casts them).
/// </summary>
public enum TunnelError
{
    None = 0,
    Config = 180,
    Connect = 182
}

public enum NetDeviceType
{
    WinTun
}

[StructLayout(LayoutKind.Sequential)]
public struct NETWORK_DEVICE_INFO
{
    public uint VirtualAdapterIndex;
}

[StructLayout(LayoutKind.Sequential)]
public struct TRAFFIC_COUNTERS
{
    public uint RxHi;
    public uint RxLo;
    public uint TxHi;
    public uint TxLo;
}

[StructLayout(LayoutKind.Sequential)]
public struct UNSAFE_BLOCKED_RESOURCE
{
    public string resource;
    public string category_label;
    public string[] sources;
    public string[] custom_labels;
    public int proto;
    public int action;
    public int category_id;
    public int n_custom_labels;
    public int n_sources;
    public int port;
    public int type;
}

/// <summary>
/// A socket created outside the tunnel and duplicated for the calling process.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PROTECTED_SOCKET_INFO
{
    public byte[] ProtocolInfo;
    public uint Handle;
}

[Guid("6f1b3a52-8c1e-4d7a-9b0e-2f5c6d3e4a01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ITunnelController
{
    void NotifyState(TunnelState state);
    void NotifyError(TunnelError error);
    void NotifyFin();
    void NotifyExit(int exitCode);
    void AuditSocketCreate(byte[] sockAddr, byte protocol);
    void AuditSocketClose(byte[] sockAddr, byte protocol);
    void AuditTraffic(TRAFFIC_COUNTERS counters);
    void FireshieldDomainBlocked(uint domainsBlockedCount);
    void FireshieldUnsafeResource(UNSAFE_BLOCKED_RESOURCE unsafeResource);
}

[Guid("6f1b3a52-8c1e-4d7a-9b0e-2f5c6d3e4a02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ITunnelManager
{
    void AssignController(ITunnelController controller);
    void AssignConfiguration(string configuration);
    void AssignInterfaceConfiguration(string localAddress, string remoteAddress, string subnetMask);
    void AssignIsolatedStoragePath(string path);
    void AssignPemCertificate(string certificate);
    void EnableAuditOutstandingSockets(bool enable);
    void EnableAuditTraffic(bool enable);
    void EnableDhcp(bool enable);
    void EnableFireshieldDomainBlocked(bool enable);
    NETWORK_DEVICE_INFO InitNetworkDevice(NetDeviceType type, string[] hints);
    void SetWinTunAdapterName(string name);
    void Start();
    void Quit(int error);
    Guid QuerySessionId();
    string QueryConnectedServerInfo();
    string QueryConnectionLog();
    string DebugGetConfiguration();
    string GetVersionString();
    PROTECTED_SOCKET_INFO CreateProtectedSocket(int processId);
    void ReleaseProtectedSocket(uint handle);
}
