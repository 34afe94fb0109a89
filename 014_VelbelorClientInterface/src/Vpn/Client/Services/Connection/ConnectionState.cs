// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Services.Connection
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Suspended,
        Disconnecting
    }
}
