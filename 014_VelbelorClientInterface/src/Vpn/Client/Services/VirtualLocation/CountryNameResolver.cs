// Written for the callers in 014 (no file held it): country names from the framework's region data; a code it does not
// know (or a special location code) is shown as it is, in upper case.
using System;
using System.Globalization;

namespace Vpn.Client.Services.VirtualLocation
{
    public sealed class CountryNameResolver : ICountryNameResolver
    {
        public string Resolve(string countryCode)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                return string.Empty;
            }

            try
            {
                return new RegionInfo(countryCode).EnglishName;
            }
            catch (ArgumentException)
            {
                return countryCode.ToUpperInvariant();
            }
        }
    }
}
