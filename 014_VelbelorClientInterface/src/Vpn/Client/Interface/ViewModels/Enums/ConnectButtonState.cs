// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Interface.ViewModels.Enums
{
    public enum ConnectButtonState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
