/*
 * Turns the general settings value into VPN connection options and keeps firewall module
 * properties in step with it. The constructor looks up the general settings provider from the
 * catalog and subscribes to its changes. Each change runs SetGeneralSettings, which writes enable
 * flags and the active domain and process lists into six of the module property objects.
 * ConfigureOptions does the same once more and then feeds the settings into a VpnOptionsBuilder,
 * so the builder gets the values at that moment, while later edits reach only the module
 * properties. Dispose ends the subscription.
 */
#nullable enable
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Vpn;
using Foundation.Vpn.Firewall.BypassDomains;
using Foundation.Vpn.Firewall.BypassProcesses;
using Foundation.Vpn.Firewall.KillSwitch;
using Foundation.Vpn.Firewall.LocalNetwork;
using Foundation.Vpn.Firewall.PreventIPLeak;
using Foundation.Vpn.Firewall.RouteDomains;
using Foundation.Vpn.Firewall.RouteProcesses;
using Calnoren.Common.Rpc;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Service.Application
{
	internal sealed class VpnConnectionConfigurator : IVpnConnectionConfigurator, IDisposable
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Subscription handle from TryObserveValueChanged; disposing it stops the provider from
		/// calling back into this instance.
		/// </summary>
		private readonly IDisposable _subscriptionGeneralSettings;
		private readonly IValueProvider<GeneralSettingsData>
			_generalSettingsProvider;
		private readonly IPreventIPLeakFirewallModuleProperties _preventIPLeakProperties;
		private readonly ILocalNetworkFirewallModuleProperties _localNetworkProperties;
		private readonly IKillSwitchFirewallModuleProperties _killSwitchProperties;
		private readonly IBypassDomainsFirewallModuleProperties _bypassDomainsProperties;
		private readonly IBypassProcessesFirewallModuleProperties _bypassProcessesProperties;
		private readonly IRouteDomainsFirewallModuleProperties _routeDomainsProperties;
		private readonly IRouteProcessesFirewallModuleProperties _routeProcessesProperties;

		public VpnConnectionConfigurator(
			IValueProviderCatalog valueProviderCatalog,
			IPreventIPLeakFirewallModuleProperties preventIPLeakProperties,
			IBypassProcessesFirewallModuleProperties bypassProcessesProperties,
			IBypassDomainsFirewallModuleProperties bypassDomainsProperties,
			IRouteProcessesFirewallModuleProperties routeProcessesProperties,
			IRouteDomainsFirewallModuleProperties routeDomainsProperties,
			ILocalNetworkFirewallModuleProperties localNetworkFirewallModuleProperties,
			IKillSwitchFirewallModuleProperties killSwitchFirewallModuleProperties)
		{
			_generalSettingsProvider = Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog)).Get<GeneralSettingsData>(Calnoren.Common.ValueProviders.General);
			_preventIPLeakProperties = Check.NotNull(preventIPLeakProperties, nameof(preventIPLeakProperties));
			_bypassDomainsProperties = Check.NotNull(bypassDomainsProperties, nameof(bypassDomainsProperties));
			_bypassProcessesProperties = Check.NotNull(bypassProcessesProperties, nameof(bypassProcessesProperties));
			_routeDomainsProperties = Check.NotNull(routeDomainsProperties, nameof(routeDomainsProperties));
			_routeProcessesProperties = Check.NotNull(routeProcessesProperties, nameof(routeProcessesProperties));
			_localNetworkProperties = Check.NotNull(localNetworkFirewallModuleProperties, nameof(localNetworkFirewallModuleProperties));
			_killSwitchProperties = Check.NotNull(killSwitchFirewallModuleProperties, nameof(killSwitchFirewallModuleProperties));

			// The subscription is made last, after every property object is assigned, because the
			// callback writes into them. If it cannot be created, the error is logged and settings
			// reach the modules only through ConfigureOptions, with no live updates.
			if (!GeneralSettings.TryObserveValueChanged(ObserveGeneralSettingsOnValueChanged, out _subscriptionGeneralSettings))
			{
				Log.Error("The subscription to the general settings has not been created");
				return;
			}
		}

		private IValueProvider<GeneralSettingsData> GeneralSettings => _generalSettingsProvider;

		private IPreventIPLeakFirewallModuleProperties PreventIPLeakProperties => _preventIPLeakProperties;

		private ILocalNetworkFirewallModuleProperties LocalNetworkProperties => _localNetworkProperties;

		private IKillSwitchFirewallModuleProperties KillSwitchProperties => _killSwitchProperties;

		private IBypassDomainsFirewallModuleProperties BypassDomainsProperties => _bypassDomainsProperties;

		private IBypassProcessesFirewallModuleProperties BypassProcessesProperties => _bypassProcessesProperties;

		private IRouteDomainsFirewallModuleProperties RouteDomainsProperties => _routeDomainsProperties;

		private IRouteProcessesFirewallModuleProperties RouteProcessesProperties => _routeProcessesProperties;

		/// <summary>
		/// Returns active bypass process names only when the BypassDomains flag is on and the list
		/// exists; otherwise it returns an empty array, so turning the flag off also clears the
		/// module's list.
		/// </summary>
		private static IReadOnlyCollection<string> GetBypassAppsList(GeneralSettingsData e)
			=> e.BypassDomains && e.BypassProcessesList is { } data
					? GetBypassAppsList(data).ToArray()
					: Array.Empty<string>();

		/// <summary>
		/// Same pattern for routed processes, gated by the RouteDomains flag rather than a
		/// process-specific flag.
		/// </summary>
		private static IReadOnlyCollection<string> GetRouteAppsList(GeneralSettingsData e)
			=> e.RouteDomains && e.RouteProcessesList is { } data
					? GetRouteAppsList(data).ToArray()
					: Array.Empty<string>();

		private static IReadOnlyCollection<string> GetBypassDomainsList(GeneralSettingsData e)
			=> e.BypassDomains && e.BypassDomainsList is { } data
					? GetBypassDomainsList(data).ToArray()
					: Array.Empty<string>();

		private static IReadOnlyCollection<string> GetRouteDomainsList(GeneralSettingsData e)
			=> e.RouteDomains && e.RouteDomainsList is { } data
					? GetRouteDomainsList(data).ToArray()
					: Array.Empty<string>();

		/// <summary>
		/// Keeps items with IsActive set and drops those whose Process is null; the local iterator
		/// yields zero or one name per item, which SelectMany flattens. Example: (a, active),
		/// (null, active), (b, inactive) give just [a].
		/// </summary>
		private static IEnumerable<string> GetBypassAppsList(IEnumerable<BypassProcessItem> e)
		{
			return e.Where(bypassProcess => bypassProcess.IsActive)
				.SelectMany(GetBypassProcess)
				.ToArray();

			static IEnumerable<string> GetBypassProcess(BypassProcessItem bypassProcess)
			{
				if (bypassProcess.Process is { } app)
					yield return app;
			}
		}

		/// <summary>
		/// Domains of active items are taken as they are, with no null filtering, unlike the
		/// process lists.
		/// </summary>
		private static IEnumerable<string> GetBypassDomainsList(IEnumerable<BypassDomainItem> e)
			=> e.Where(x => x.IsActive).Select(x => x.Domain).ToArray();

		private static IEnumerable<string> GetRouteDomainsList(IEnumerable<RouteDomainItem> e)
			=> e.Where(x => x.IsActive).Select(x => x.Domain).ToArray();

		private static IEnumerable<string> GetRouteAppsList(IEnumerable<RouteProcessItem> e)
		{
			return e.Where(x => x.IsActive)
				.SelectMany(GetRouteProcess)
				.ToArray();

			static IEnumerable<string> GetRouteProcess(RouteProcessItem routeProcess)
			{
				if (routeProcess.Process is { } app)
					yield return app;
			}
		}

		public async ValueTask ConfigureOptions(VpnOptionsBuilder builder, CancellationToken token)
		{
			Check.NotNull(builder, nameof(builder));

			// Получаем настройки
			var generalSettings = GeneralSettings?.Value;
			// With no settings value, the builder is left as it came in and no module property is
			// touched.
			if (generalSettings is not null)
			{
				// Must run before the builder calls: LocalNetworkAccess below reads
				// LocalNetworkProperties.Enabled, which this call sets from the settings.
				SetGeneralSettings(generalSettings);

				// These lists are not gated by the BypassDomains or RouteDomains flags, unlike the
				// ones SetGeneralSettings stores; the builder gets the flags separately. Example:
				// BypassDomains off with two active domains gives the builder both domains, while
				// the module gets an empty list.
				var bypassDomainsList = generalSettings.BypassDomainsList?.Where(x => x.IsActive)
					.Select(x => x.Domain)
					.ToArray() ?? [];

				var bypassAppsList = generalSettings.BypassProcessesList is not null
					? GetBypassAppsList(generalSettings.BypassProcessesList).ToArray()
					: [];

				var routeDomainsList = generalSettings.RouteDomainsList?.Where(x => x.IsActive)
					.Select(x => x.Domain)
					.ToArray() ?? [];

				var routeAppsList = generalSettings.RouteProcessesList is not null
					? GetRouteAppsList(generalSettings.RouteProcessesList).ToArray()
					: [];

				// Первая установка настроек, потом они будут обновляться в SetGeneralSettings
				builder
					.PreventIPLeaks(generalSettings.PreventIPLeak)
					.BypassDomains(generalSettings.BypassDomains)
					.BypassDomainsList(bypassDomainsList)
					.BypassAppsList(bypassAppsList)
					.RouteDomains(generalSettings.RouteDomains)
					.RouteDomainsList(routeDomainsList)
					.RouteAppsList(routeAppsList)
					.KillSwitch(KillSwitchProperties.Enabled)
					.LocalNetworkAccess(LocalNetworkProperties.Enabled);
			}

			// Nothing here is asynchronous; awaiting a completed task only fits the ValueTask
			// signature, so the method finishes synchronously.
			await Task.CompletedTask;
		}

		/// <summary>
		/// Called from ConfigureOptions and from every change notification, so module properties
		/// follow the latest settings even after connection options were built. One flag drives two
		/// modules each: BypassDomains enables process and domain bypass, and RouteDomains enables
		/// process and domain routing. Kill switch state is never written here; ConfigureOptions
		/// only reads it.
		/// </summary>
		private void SetGeneralSettings(GeneralSettingsData e)
		{
			PreventIPLeakProperties.Enabled = e.PreventIPLeak;
			LocalNetworkProperties.Enabled = e.LocalNetwork;
			var bypassDomains = e.BypassDomains;
			BypassProcessesProperties.Enabled = bypassDomains;
			BypassProcessesProperties.BypassProcesses = GetBypassAppsList(e);
			BypassDomainsProperties.Enabled = bypassDomains;
			BypassDomainsProperties.BypassDomains = GetBypassDomainsList(e);
			var routeDomains = e.RouteDomains;
			RouteProcessesProperties.Enabled = routeDomains;
			RouteProcessesProperties.RouteProcesses = GetRouteAppsList(e);
			RouteDomainsProperties.Enabled = routeDomains;
			RouteDomainsProperties.RouteDomains = GetRouteDomainsList(e);
		}

		public void Dispose()
		{
			_subscriptionGeneralSettings.Dispose();
		}

		/// <summary>
		/// Runs for each settings change delivered by the subscription; it updates the module
		/// properties only, not any builder already configured.
		/// </summary>
		private void ObserveGeneralSettingsOnValueChanged(object? sender, ValueEventArgs<GeneralSettingsData> e)
		{
			SetGeneralSettings(e.Value);
		}
	}
}
