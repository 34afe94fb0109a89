// Stand-in for Google sign-in of the Velbelor client (014): no Google account service is reachable
// here, so every sign-in is refused. Compiled into Velbelor.Client.Interface.
using System.Threading.Tasks;
using NLog;

namespace Vpn.Client.Services.GoogleSignIn
{
    public sealed class GoogleSignInService : IGoogleSignInService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public Task<bool> HandleGoogleSignIn()
        {
            Logger.Info("Google sign-in is not available.");
            return Task.FromResult(false);
        }
    }
}
