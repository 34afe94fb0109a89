// Written for MainViewModel (no file held it): it takes one by injection and calls no member of it.
namespace Vpn.Client.Services.UserIP
{
    public sealed class UserIPInformationService : IUserIPInformationService
    {
    }
}
