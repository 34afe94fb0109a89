// Written for the callers in 014 (no file held it): links this device to an e-mail account (a sign-in link is mailed;
// onError receives the reason of a refusal) and unlinks it.
using System;
using System.Threading.Tasks;

namespace Vpn.Client.Services.Linking
{
    public interface ILinkingService
    {
        Task LinkDevice(string email, Action<string> onError);

        Task UnlinkDevice();
    }
}
