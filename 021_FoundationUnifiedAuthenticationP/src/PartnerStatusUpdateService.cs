/*
 * Looks up the current partner user for an access token and records the attempt with the tracking
 * service. The public UpdateStatus creates a fresh attempt ID, then logs and rethrows any failure.
 * The private overload opens a tracked operation, calls the partner API, and closes the operation
 * from a finally block. Nothing is returned to the caller; the only results are the tracking
 * record and any exception.
 */
using System;
using Foundation.Annotations;
using Foundation.Backend.Partner;
using Foundation.Common.Rpc.Authentication.Partner;
using Foundation.Common.Rpc.Authentication.Vpn;
using Foundation.UnifiedAuthentication.Tracking;
using NLog;
using System.Threading.Tasks;
using System.Threading;

namespace Foundation.UnifiedAuthentication.PartnerStatusUpdate;

internal sealed class PartnerStatusUpdateService : IPartnerStatusUpdateService
{
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    private readonly IPartnerApiClient PartnerApiClient;
    private readonly IUnifiedAuthenticationTrackingService UnifiedAuthenticationTrackingService;

    public PartnerStatusUpdateService(IPartnerApiClient partnerApiClient, IUnifiedAuthenticationTrackingService unifiedAuthenticationTrackingService)
    {
        PartnerApiClient = Check.NotNull(partnerApiClient, nameof(partnerApiClient));
        UnifiedAuthenticationTrackingService = Check.NotNull(unifiedAuthenticationTrackingService, nameof(unifiedAuthenticationTrackingService));
    }

    public async Task UpdateStatus(string accessToken)
    {
        try
        {
            // A new GUID on each call ties the API request and its tracking events to one attempt.
            var attemptID = new UnifiedAuthenticationAttemptID(Guid.NewGuid());
            await UpdateStatus(attemptID, accessToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Rethrowing after logging still lets the caller see the failure.
            Logger.Error(ex, "Exception in UpdateStatus");
            throw;
        }
    }

    private static VpnAuthenticationMethod MapPartnerAuthenticationMethodToVpnAuthenticationMethod(PartnerAuthenticationMethod e)
    {
        // Only GoogleSignIn and Plume have VPN equivalents; any other value throws
        // InvalidOperationException.
        return e switch
        {
            PartnerAuthenticationMethod.GoogleSignIn => VpnAuthenticationMethod.GoogleSignIn,
            PartnerAuthenticationMethod.Plume => VpnAuthenticationMethod.Plume,
            _ => throw new InvalidOperationException()
        };
    }

    private async Task UpdateStatus(UnifiedAuthenticationAttemptID attemptID, string accessToken)
    {
        PartnerUserInfo? userInfo = null;
        Exception? exception = null;

        try
        {
            UnifiedAuthenticationTrackingService.BeginOperation(attemptID);

            // The null check comes after BeginOperation, so a missing token is still recorded by
            // EndOperation.
            if (accessToken == null) {
                throw new InvalidOperationException("Access token is null");
            }

            userInfo = await PartnerApiClient
                .GetCurrentUser(accessToken, attemptID, CancellationToken.None);

            Logger.Debug("Successful partner API call.");
        }
        catch (Exception ex)
        {
            // Kept for the finally block; the bare throw preserves the original stack trace.
            exception = ex;
            throw;
        }
        finally
        {
            // Completed is sent on success and on failure. On failure userInfo stays null, so the
            // method is null and the exception is set.
            UnifiedAuthenticationTrackingService.EndOperation(
                TrackingEventType.Completed,
                attemptID,
                null,
                AuthenticationBackend.Default,
                userInfo != null ? (VpnAuthenticationMethod?)MapPartnerAuthenticationMethodToVpnAuthenticationMethod(userInfo.AuthenticationMethod) : null,
                exception,
                null);
        }
    }
}
