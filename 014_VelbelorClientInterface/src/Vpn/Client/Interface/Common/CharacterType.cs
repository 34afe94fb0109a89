// Written for the callers in 014 (no file held it): the globe character's look on the main screen.
// MainViewModel names three looks otherwise: one look under two names.
namespace Vpn.Client.Interface.Common
{
    public enum CharacterType
    {
        Connected,
        Connecting,
        Error,
        Disconnected,
        Static = Disconnected,
        StaticConnecting = Connecting,
        Success = Connected
    }
}
