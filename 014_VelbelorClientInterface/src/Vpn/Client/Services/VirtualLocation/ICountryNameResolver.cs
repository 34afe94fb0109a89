// Written for the callers in 014 (no file held it): the display name of a country code.
namespace Vpn.Client.Services.VirtualLocation
{
    public interface ICountryNameResolver
    {
        string Resolve(string countryCode);
    }
}
