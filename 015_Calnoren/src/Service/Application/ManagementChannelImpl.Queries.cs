/*
 * Implements part of the management channel: a once-only async teardown and queries for adapter
 * info, virtual locations, VPN protocol, client state and first-run state. The location queries
 * fall back to a cached list, configuration, or a single default code when the live source is
 * empty or throws. DisposeAsync acquires each lock before disposing it, releases the owned
 * components in sequence and calls the synchronous Dispose last.
 */
namespace Calnoren.Service.Application {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Foundation.Common;
	using Foundation.Common.Reactive;
	using Foundation.Common.Threading;
	using Foundation.ServiceDiscovery.Configuration;
	using Calnoren.Common.Rpc;

	public sealed partial class ManagementChannelImpl : IManagementChannel {
		public async ValueTask DisposeAsync() {
			// The atomic increment lets only the first caller proceed; a second or concurrent call
			// sees 2 or more and returns at once, since the counter is never decremented.
			if (Interlocked.Increment(ref _disposeCounter) > 1) return;

			await ContextEx.SwitchToThreadPool(false);
			Logger.Trace(StringTable.Get(11384));

			// Awaiting the lock before disposing it means disposal waits until any current holder
			// has released it.
			await _uiConnectedLock.LockAsync();
			_uiConnectedLock.Dispose();
			Logger.Trace(StringTable.Get(11414));

			Logger.Trace(StringTable.Get(11450));

			await _servicePowerEventsLock.LockAsync();
			_servicePowerEventsLock.Dispose();
			Logger.Trace(StringTable.Get(11510));

			_backendFactory.Dispose();

			Logger.Trace(StringTable.Get(11568));

			// Targets still registered only produce a warning; the broadcaster is disposed
			// regardless.
			if (!await _eventsBroadcaster.IsTargetCollectionEmptyAsync()) {
				Logger.Warn(CultureInfo.InvariantCulture, StringTable.Get(11632), StringTable.Get(11698));
			}

			_eventsBroadcaster.Dispose();
			Logger.Trace(StringTable.Get(11764));

			_gracefulChecker.IsRunning = false;
			Logger.Trace(StringTable.Get(11862));

			await _serviceRegistry.TryAsyncDispose().ConfigureAwait(false);

			_serviceRegistry.TryDispose();

			_dataContainerCatalog.Dispose();
			_registryDataContainerFactory.TryDispose();

			// The synchronous Dispose runs only after every component above has been released.
			Dispose();

			Logger.Trace(StringTable.Get(11922));
		}
		
		public async Task<WlanNetworkAdapterInfo> GetWlanNetworkAdapterInfoAsync() {
			await ContextEx.SwitchToThreadPool(true);
			return SafeInvoke(
				GetAdapterInfo,
				this._wlanService,
				StringTable.Get(11958)
			);
		}
		public async Task<string[]> GetEffectiveVirtualLocationsAsync() {
			await ContextEx.SwitchToThreadPool();
			return await SafeInvokeAsync<string[]>(
				func: async () => {
					try {
						// Each location expands to its own code followed by its children, e.g.
						// parent A with children A1, A2 gives A, A1, A2.
						var result = (await QueryVirtualLocations())
							.SelectMany(static location => location.Children.Prepend(location.Code))
							.ToList();
						// A non-empty live list gets the special locations appended and duplicates
						// removed, and a copy is cached for later empty results.
						if (result is { Count: > 0 }) {
							result = result.Concat(this._specialLocations)
								.Distinct()
								.ToList();
							
							this._cachedLocations = result.ToList();
							return result.ToArray();
						}
						if (this._cachedLocations is { Count: > 0 }) {
							return this._cachedLocations.ToArray();
						}

						// With no live data and no cache, configuration supplies the list, which
						// is cached without the special locations.
						var locations = await QueryVirtualLocationsFromConfiguration().ConfigureAwait(false);
						this._cachedLocations = locations
							.SelectMany(static location => location.Children.Prepend(location.Code))
							.ToList();
						return this._cachedLocations.ToArray();
					}
					catch (Exception error) {
						Logger.Error(error, StringTable.Get(2274), nameof (GetEffectiveVirtualLocationsAsync));
						return new[] { this._productSettings.DefaultVirtualLocationCode };
					}
				},
				operationName: StringTable.Get(2590)
			);
		}
		
		public async Task<string[]> GetVirtualLocationsAsync() {
			try {
				var locations = await _virtualLocationsDiscoverer.GetObservable().GetNextAsync().ConfigureAwait(false);
				var result = new List<string>();
				// Parents are kept only when free and children only when not free: free parent P
				// with free C1 and paid C2 yields P, C2.
				foreach (var location in locations.Locations) {
					if (location.IsFree) {
						// only parent locations are supposed to have IsFree=true
						result.Add(location.Code);
					}

					result.AddRange(location.Children
						.Where(static i => !i.IsFree)
						.Select(static i => i.Code)
					);
				}

				return result.ToArray();
			}
			catch (Exception error) {
				Logger.Error(error, StringTable.Get(2274), StringTable.Get(12234));
				return new[] { this._productSettings.DefaultVirtualLocationCode };
			}
		}
		public async Task<string> GetVpnProtocolAsync() {
			var protocol = this._generalSettings.Value.VpnProtocol;
			var options = await GetVpnProtocolOptionsAsync().ConfigureAwait(false);

			// A stored protocol not among the options, compared case-insensitively, is replaced by
			// the default and written back to the settings.
			if (!options.Contains(protocol, StringComparer.OrdinalIgnoreCase)) {
				protocol = Calnoren.Common.Rpc.GeneralSettingsData.GetDefaultVpnProtocol();
				this._generalSettings.Value.VpnProtocol = protocol;
			}

			return protocol;
		}
		#region IChannel
		public async Task<ClientState> GetClientStateAsync() {
			// Expiry is checked first, so an expired product reports ProductExpired even when
			// activated.
			if (_productExpiredChecker.IsExpired) {
				return ClientState.ProductExpired;
			}

			var isActivated = await _unifiedConnectorService.IsActivatedAsync().ConfigureAwait(false);
			if (!isActivated) {
				return ClientState.NotActivated;
			}

			return ClientState.Ready;
		}
		public async Task<FirstRunState> GetFirstRunStateAsync() {
			var registryEmpty = await _firstRunChecker.GetRegistryIsEmptyAsync().ConfigureAwait(false);

			// If the registry is empty, we can be sure that it's the first run
			if (registryEmpty) return FirstRunState.ShowAll;

			// Empty registry has already been checked for beforehand, so we explicitly set the skip flag here
			var hasLicenseKey = await _firstRunChecker
				.HasLicenseKeyAsync(skipRegistryCheck: true)
				.ConfigureAwait(false);

			// Without a license key a non-first run still shows the full sequence.
			if (hasLicenseKey) {
				return FirstRunState.ShowWelcomeOnly;
			}

			return FirstRunState.ShowAll;
		}
		#endregion IChannel
	}
}
