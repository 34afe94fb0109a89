/*
 * Hands out a Unified SD access token, authenticating through ConfigurationBackendService only
 * when no token is cached, when the cached one is near expiry, or when the caller's operation
 * context differs from the last one seen. The cached token and that context are read and written
 * only under taskLock. The lock is held across the Authenticate await, so concurrent callers wait
 * and then reuse the token the first caller obtained. ResetCachedToken forces the next call to
 * authenticate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.ServiceDiscovery;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Configuration;

internal sealed class ConfigurationAuthenticationService : IDisposable
{
    private const string TokenExpiredReason = "expired";
    private const string TokenAbsentReason = "absent";

    private readonly ILogger<ConfigurationAuthenticationService> logger;
    private readonly ConfigurationBackendService configurationBackendService;
    private readonly AsyncLock taskLock = new AsyncLock();

    /// <summary>
    /// Null until the first authentication and after any reset; it is replaced only when
    /// Authenticate returns.
    /// </summary>
    private AuthenticationToken authenticationToken;
    private ServiceDiscoveryOperationContext lastAuthOperationContext;

    public ConfigurationAuthenticationService(ILogger<ConfigurationAuthenticationService> logger, ConfigurationBackendService configurationBackendService)
    {
        this.logger = logger;
        this.configurationBackendService = configurationBackendService;
    }

    public void Dispose()
    {
        this.taskLock.Dispose();
    }

    internal async Task<string> GetTokenOrAuthenticate(string accessToken, ServiceDiscoveryOperationContext operationContext, CancellationToken cancellationToken)
    {
        using (this.taskLock.Lock(cancellationToken))
        {
            // Runs first so that a token obtained under another context is not reused; the new
            // context is recorded even if the authentication below then fails.
            this.ResetCachedTokenIfOperationContextChanged(operationContext);
            var currentToken = this.authenticationToken;
            var tokenAbsent = currentToken == null;
            var tokenExpired = currentToken != null && IsTokenExpired(currentToken);
            if (tokenAbsent || tokenExpired)
            {
                var unifisdAuthReason = GetUnifiedSDAuthReason(tokenAbsent, tokenExpired);
                // If this throws, the field keeps its prior value, either null or the expired
                // token, and the next call tries again.
                var authenticationToken = await this.Authenticate(accessToken, unifisdAuthReason, operationContext, cancellationToken).ConfigureAwait(false);
                this.authenticationToken = authenticationToken;
                this.logger.LogDebug("No stored Unified SD access token - performed authentication.");
            }
            else
            {
                this.logger.LogDebug("Using a stored Unified SD access token.");
            }

            return this.authenticationToken.AccessToken;
        }
    }

    internal void ResetCachedToken()
    {
        using (this.taskLock.Lock())
        {
            this.authenticationToken = null;
            this.lastAuthOperationContext = null;
        }
    }

    /// <summary>
    /// Expired is checked first. The exception is reached only when neither flag is set, and
    /// GetTokenOrAuthenticate never passes that case.
    /// </summary>
    private static string GetUnifiedSDAuthReason(bool tokenAbsent, bool tokenExpired)
    {
        if (tokenExpired)
        {
            return TokenExpiredReason;
        }

        if (tokenAbsent)
        {
            return TokenAbsentReason;
        }

        throw new InvalidOperationException();
    }

    private static bool IsTokenExpired(AuthenticationToken value)
    {
        // Treats a token as expired five minutes early: one that expires at 10:00 UTC counts as
        // expired from 09:55 onward.
        return (value.ExpirationTimeUtc - TimeSpan.FromMinutes(5)) <= DateTime.UtcNow;
    }

    private void ResetCachedTokenIfOperationContextChanged(ServiceDiscoveryOperationContext operationContext)
    {
        // Compared with !=, and the new context is stored even when no token was cached.
        if (this.lastAuthOperationContext != operationContext)
        {
            this.lastAuthOperationContext = operationContext;
            if (this.authenticationToken != null)
            {
                this.authenticationToken = null;
                this.logger.LogDebug("Resetting auth token because of operation context change.");
            }
        }
    }

    private async Task<AuthenticationToken> Authenticate(string accessToken, string reason, ServiceDiscoveryOperationContext operationContext, CancellationToken cancellationToken)
    {
        var authTokenOperation = await this.configurationBackendService.Authenticate(accessToken, reason, operationContext, cancellationToken).ConfigureAwait(false);
        return authTokenOperation;
    }
}
