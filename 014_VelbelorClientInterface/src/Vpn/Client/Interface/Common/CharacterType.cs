// Written for the callers in 014 (no file held it): the globe character's look on the main screen.
namespace Vpn.Client.Interface.Common
{
    public enum CharacterType
    {
        Connected,
        Connecting,
        Error,
        Disconnected,
        Static,
        StaticConnecting,
        Success
    }
}
