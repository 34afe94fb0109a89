/*
 * Declares an asynchronous contract for querying configuration sections by key under a base URI
 * and for getting an authentication token from a partner access token, and exposes events for
 * operation start, end and invocation.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnifiedSDK.ServiceDiscovery
{
    public interface IUnifiedConfigurationDistributionApi
    {
        event EventHandler<OperationStartedEventArgs> OperationStarted;
        event EventHandler<OperationEndedEventArgs> OperationEnded;
        event EventHandler<OperationInvokedEventArgs> OperationInvoked;
        /// <summary>
        /// The operationContext argument defaults to null, so callers may omit it.
        /// </summary>
        Task<ConfigurationRetrievalResult> QuerySectionsAsync(Uri baseUri, IReadOnlyList<SectionKey> sectionKeys, string accessToken, IDictionary<string, object> parameters, CancellationToken cancellationToken, ServiceDiscoveryOperationContext operationContext = null);
        Task<AuthenticationToken> Authenticate(Uri baseUri, string partnerAccessToken, object tag, CancellationToken cancellationToken);
    }
}
