/*
 * Contract for refreshing partner status from an access token.
 */
using System.Threading.Tasks;

namespace Foundation.UnifiedAuthentication.PartnerStatusUpdate
{
    public interface IPartnerStatusUpdateService
    {
        Task UpdateStatus(string accessToken);
    }
}
