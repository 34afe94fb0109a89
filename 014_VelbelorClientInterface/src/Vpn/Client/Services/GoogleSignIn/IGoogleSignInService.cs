// Written for the callers in 014 (no file held it): signs in with a Google account; answers whether it succeeded.
using System.Threading.Tasks;

namespace Vpn.Client.Services.GoogleSignIn
{
    public interface IGoogleSignInService
    {
        Task<bool> HandleGoogleSignIn();
    }
}
