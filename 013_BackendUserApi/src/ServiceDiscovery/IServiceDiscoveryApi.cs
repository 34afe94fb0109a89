/*
 * Declares the error codes for a configuration section lookup and a contract for querying sections
 * and authenticating against a base URI, with events that report each operation's start, end and
 * invocation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Backend.UserApi.ServiceDiscovery
{
    public enum ConfigurationSectionError
    {
        None,
        NotFound,
        InternalError,
        Unknown
    }

    public interface IUnifiedConfigurationDistributionApi
    {
        event EventHandler<OperationStartedEventArgs>? OperationStarted;
        event EventHandler<OperationEndedEventArgs>? OperationEnded;
        event EventHandler<OperationInvokedEventArgs>? OperationInvoked;

        /// <summary>
        /// The parameters dictionary may be null; the access token is passed as a plain string.
        /// </summary>
        Task<ConfigurationRetrievalResult> QuerySectionsAsync(Uri baseUri, IReadOnlyList<SectionKey> sectionKeys, string accessToken, IDictionary<string, object>? parameters, CancellationToken cancellationToken);

        /// <summary>
        /// The tag may be null.
        /// </summary>
        Task<AuthenticationToken> Authenticate(Uri baseUri, string partnerAccessToken, object? tag, CancellationToken cancellationToken);
    }
}
