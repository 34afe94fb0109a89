/*
 * Delegates each partner API call to an inner client while an antiblocking domain rotator stays
 * attached to it. The constructor builds that client from the configuration's endpoint provider
 * and metadata. It then installs the rotator with the configuration's domain cycler and relays the
 * client's operation events. Dispose undoes the install and the subscription, then disposes the
 * inner client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Backend.Antiblocking;
using Foundation.Backend.Common;
using Foundation.Common.Rpc.Authentication.Partner;
using Foundation.Common.Web;
using Foundation.PartnerApi;
using Foundation.Sdk;
using PartnerApiClientImpl = Foundation.PartnerApi.PartnerApiClient;

namespace Foundation.Backend.Partner
{
	internal sealed class PartnerApiClient : IPartnerApiClient, IDisposable
	{
		private readonly PartnerApiClientImpl         _client;
		private readonly IAntiblockingDomainRotator   _domainRotator;
		/// <summary>
		/// Holds the session returned by Install, which is handed back to Uninstall on disposal.
		/// </summary>
		private          IAntiblockingDomainRotatorSession? _domainRotatorSession;

		public PartnerApiClient(IPartnerApiClientConfigurationInternal configuration, IHttpChannelFactory channelFactory, IAntiblockingDomainRotator domainRotator)
		{
			_domainRotator = Check.NotNull(domainRotator, nameof(domainRotator));

			// The inner client receives the endpoint provider rather than a single fixed Uri.
			_client = new PartnerApiClientImpl(configuration.Endpoint, channelFactory, configuration.CreateMetadata());

			_domainRotatorSession = _domainRotator.Install(_client, configuration.DomainCycler);
			_client.OperationInvoked += InvokeOperationInvoked;
		}

		public event EventHandler<ApiOperationInvokedEventArgs>? OperationInvoked;

		/// <summary>
		/// Re-raised with this wrapper as sender, so subscribers never see the inner client.
		/// </summary>
		private void InvokeOperationInvoked(object sender, ApiOperationInvokedEventArgs e) => OperationInvoked?.Invoke(this, e);

		public Task<PartnerAuthenticationResult> QueryVpnAuthentication(PartnerAuthenticationParameters partnerAuthenticationParameters, object tag, CancellationToken cancellationToken) => _client.QueryVpnAuthentication(partnerAuthenticationParameters, tag, cancellationToken);

		public Task<PartnerUserInfo>         GetCurrentUser(string accessToken, object tag, CancellationToken cancellationToken) => _client.GetCurrentUser(accessToken, tag, cancellationToken);

		public Task<VpnNodeDiscoveryResult> ProvideVpnNodes(string accessToken, string virtualLocation, object tag, CancellationToken cancellationToken) => _client.ProvideVpnNodes(accessToken, virtualLocation, tag, cancellationToken);

		public void Dispose()
		{
			// The rotator is detached before the client it was installed on is disposed.
			_domainRotator.Uninstall(_domainRotatorSession);
			if(_client != null)
			{
				_client.OperationInvoked -= InvokeOperationInvoked;
				_client.Dispose();
			}
		}
	}
}
