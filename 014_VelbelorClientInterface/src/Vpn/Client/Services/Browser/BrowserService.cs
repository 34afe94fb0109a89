// Written for the callers in 014 (no file held it): opens the address with the shell, that is in the
// user's default browser (or mail program for a mailto: address).
using System;
using System.Diagnostics;

namespace Vpn.Client.Services.Browser
{
    public sealed class BrowserService : IBrowserService
    {
        public void OpenUrl(Uri url) => Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });
    }
}
