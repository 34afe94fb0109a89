// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Services.Linking
{
    public enum DeviceLinkingStatus
    {
        LoggedOut,
        Linked,
        Unlinked,
        Pending
    }
}
