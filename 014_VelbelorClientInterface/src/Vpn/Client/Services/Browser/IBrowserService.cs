// Written for the callers in 014 (no file held it): opens an address in the user's browser.
using System;

namespace Vpn.Client.Services.Browser
{
    public interface IBrowserService
    {
        void OpenUrl(Uri url);
    }
}
