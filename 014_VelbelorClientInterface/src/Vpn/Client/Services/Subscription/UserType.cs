// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Services.Subscription
{
    public enum UserType
    {
        Free,
        Premium,
        Basic,
        Paid
    }
}
