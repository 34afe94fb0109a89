/*
 * Supplies the endpoint and client metadata the partner API client is built from, and lets the
 * domain rotator switch endpoints. Initialize must run before Endpoint or CreateMetadata is read,
 * because both return fields set only there. Initialize loads the locally configured domains into
 * a shuffled cycling provider, coalesces any quirk override with it, and builds the metadata. It
 * then starts a background download whose discovered domains replace the cycling list. CycleDomain
 * advances that list, and Dispose releases it.
 */
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Debugging;
using Foundation.Common.Diagnostics;
using Foundation.Common.Extensions;
using Foundation.Common.Reactive;
using Foundation.Common.Serialization.TypeHandling;
using Foundation.Composition;
using Foundation.ServiceDiscovery.Configuration;
using Foundation.Sdk;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Foundation.ServiceDiscovery;
using NLog;
using Foundation.ServiceDiscovery.Configuration.Partner;
using System.Diagnostics.CodeAnalysis;
using Foundation.Backend.Antiblocking;

namespace Foundation.Backend.Partner
{

	internal sealed class  PartnerApiClientConfiguration : IPartnerApiClientConfigurationInternal, IPartnerApiClientConfiguration, IDomainCycler, IInitializable, IDisposable
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		private readonly IProductInstance           _product;
		private readonly IComputerSystem                _computerSystem;
		private readonly IServiceConfigurationDiscoverer<ServiceDiscovery.Configuration.Partner.PartnerApi> _configurationDiscoverer;
		private readonly IValueProvider<string>         _languageProvider;
		private readonly IValueProvider<string>         _timeZoneProvider;
		/// <summary>
		/// Null until Initialize runs. CycleDomain advances it, and it is reassigned when discovery
		/// completes.
		/// </summary>
		private          CyclingValueProvider<Uri>?     _endpointProvider;
		private          IValueProvider<Uri>?           _endpoint;
		private          IValueProvider<Uri>?           _quirkProvider;
		private          ClientMetadata?                _metadata;
		private readonly ILocalConfigurationLoader      _localConfigurationLoader;

		public PartnerApiClientConfiguration(IProductInstance product, IComputerSystem computerSystem, IValueProviderCatalog valueProviderCatalog, IServiceConfigurationDiscoverer<ServiceDiscovery.Configuration.Partner.PartnerApi> configurationDiscoverer, ILocalConfigurationLoader localConfigurationLoader)
		{
			Check.NotNull(product,              nameof(product));
			Check.NotNull(computerSystem,       nameof(computerSystem));
			Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));
			Check.NotNull(configurationDiscoverer, nameof(configurationDiscoverer));
			Check.NotNull(localConfigurationLoader, nameof(localConfigurationLoader));

			_product        = product;
			_computerSystem = computerSystem;
			_configurationDiscoverer = configurationDiscoverer;
			// Falls back to the current culture's two-letter code, for example en under an English
			// culture. The time zone falls back to an empty string.
			_languageProvider = valueProviderCatalog.Get<string>(KeyConsts.DefaultLanguageProviderKey, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			_timeZoneProvider = valueProviderCatalog.Get<string>(KeyConsts.DefaultTimeZoneProviderKey, string.Empty);

			_localConfigurationLoader = localConfigurationLoader;
		}

		public IValueProvider<Uri>        Endpoint      => _endpoint!;
		public IDomainCycler              DomainCycler  => this;

		public ClientMetadata CreateMetadata() => _metadata!;

		/// <summary>
		/// Does nothing before Initialize, since there is no list to advance yet.
		/// </summary>
		public void CycleDomain()
		{
			if(_endpointProvider != null)
			{
				var oldEndpoint = _endpointProvider.Value;
				_endpointProvider.Cycle();
				Logger.Trace($"Change endpoint from {oldEndpoint} to {_endpointProvider.Value}");
			}
		}

		public void Dispose() => _endpointProvider?.Dispose();

		[MemberNotNull(nameof(_endpointProvider))]
		public void Initialize()
		{
			var allEndpoints = _localConfigurationLoader.LoadEndpoints();

			// The endpoints are copied into a list and shuffled before cycling starts.
			_endpointProvider = new CyclingValueProvider<Uri>(allEndpoints.ToReadOnlyList().Shuffle());

			_quirkProvider           = Quirks.Instance.Get<Uri>(KeyConsts.PartnerApiDomainNameQuirkKey);
			// The quirk override is placed ahead of the cycling list in the coalesce.
			_endpoint                = ValueProvider.Coalesce(_quirkProvider, _endpointProvider);
			// The language and time zone are passed as providers, not as values read once here.
			_metadata                = new ClientMetadata(_product.DeviceHash, _product.Version, _product.Brand, _product.PartnerApiCarrierID, _computerSystem.Manufacturer, _computerSystem.Model) { LanguageCodeIso2 = _languageProvider, TimeZone = _timeZoneProvider };

			// Not awaited, so Initialize returns at once. The endpoint provider is already set
			// before the task starts, so the download can assign to it.
			Task.Run(DownloadConfigurationAsync);
		}

		private async Task DownloadConfigurationAsync()
		{
			// Failures are logged and rethrown, but since the task is not awaited, nothing in this
			// class observes them.
			try
			{
				// Waits only for the next discovered section, so each Initialize applies a single
				// update.
				ServiceDiscovery.Configuration.Partner.PartnerApi configurationSection = await _configurationDiscoverer.GetObservable().GetNextAsync().ConfigureAwait(false);

				_endpointProvider!.Assign(configurationSection.Domains.ToReadOnlyList().Shuffle());
			}
			catch(Exception e) { Logger.Error(e, "Failed to download quirks"); throw; }
		}
	}
}
