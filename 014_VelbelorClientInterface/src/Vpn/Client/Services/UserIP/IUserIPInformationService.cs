// Written for the callers in 014 (no file held it): MainViewModel takes one by injection and calls no member of it.
namespace Vpn.Client.Services.UserIP
{
    public interface IUserIPInformationService
    {
    }
}
