// Written for the callers in 014 (no file held it): the locations of the backend (SDK GetLocations,
// read when the application starts), the chosen location (kept in the settings file; "fastest", the
// optimal location, until one is chosen), and the free and quick locations of the
// "velbelor_locations" configuration section ({"free": [codes], "quick": [codes]}).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Settings;
using Foundation.Vpn;
using NLog;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.VirtualLocation
{
    /// <summary>
    /// The chosen location is kept only as a code and is looked up against the loaded list on every
    /// read. The list itself is loaded once in the background and then swapped in whole.
    /// </summary>
    public sealed class VirtualLocationService : IVirtualLocationService
    {
        public const string FastestLocationCode = "fastest";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly VpnSession session;
        private readonly ConfigurationSections configuration;
        private readonly ISetting<string> currentLocationCode;
        /// <summary>
        /// Stays empty until LoadLocationsAsync succeeds. The field is replaced rather than
        /// changed, so a reader sees either the old list or the new one.
        /// </summary>
        private IReadOnlyCollection<VpnLocation> availableLocations = Array.Empty<VpnLocation>();

        public VirtualLocationService(VpnSession session, ConfigurationSections configuration, JsonSettingsStore store)
        {
            this.session = session;
            this.configuration = configuration;
            currentLocationCode = store.Setting("CurrentLocation", FastestLocationCode);
            // This runs without being awaited, so the constructor returns before the locations
            // arrive. Until then, FindLocation finds no match and builds a bare location from the
            // code alone.
            Task.Run(LoadLocationsAsync);
        }

        public event EventHandler<ValueEventArgs<VpnLocation>> CurrentLocationChanged;

        public event EventHandler<ValueEventArgs<IReadOnlyCollection<VpnLocation>>> AvailableLocationsChanged;

        public VpnLocation CurrentLocation
        {
            // Never null. For example, if the stored code is "fastest" and the list has no entry
            // with that code, the getter returns new VpnLocation("fastest", []).
            get => FindLocation(currentLocationCode.Value);
            set
            {
                // Null stores "fastest". The event carries the getter's result, which is the
                // location re-resolved against the list.
                currentLocationCode.Value = value?.Code ?? FastestLocationCode;
                CurrentLocationChanged?.Invoke(this, new ValueEventArgs<VpnLocation>(CurrentLocation));
            }
        }

        public IReadOnlyCollection<VpnLocation> AvailableLocations => availableLocations;

        public async Task<ICollection<VpnLocation>> GetFreeLocationsAsync()
        {
            var section = await configuration.GetAsync<LocationsSection>("velbelor_locations").ConfigureAwait(false);
            // A missing section or a missing "free" list gives an empty result. A code that is not
            // in the list still yields a bare location.
            return (section?.Free ?? new List<string>()).Select(FindLocation).ToList();
        }

        public async Task<IEnumerable<string>> GetQuickLocations()
        {
            var section = await configuration.GetAsync<LocationsSection>("velbelor_locations").ConfigureAwait(false);
            // The codes are returned as the configuration gives them, without any check against
            // the list.
            return section?.Quick ?? new List<string>();
        }

        /// <summary>
        /// The match ignores case, so "US" finds a location coded "us".
        /// </summary>
        private VpnLocation FindLocation(string code) =>
            availableLocations.FirstOrDefault(location => string.Equals(location.Code, code, StringComparison.OrdinalIgnoreCase))
            ?? new VpnLocation(code, Array.Empty<string>());

        private async Task LoadLocationsAsync()
        {
            try
            {
                var token = await session.GetAccessTokenAsync().ConfigureAwait(false);
                var response = await session.CallAsync(() => session.Sdk.GetLocationsAsync(token, session.Protocol)).ConfigureAwait(false);
                // The backend's Name becomes the code, and no sub-locations are kept.
                availableLocations = response.Locations.Select(location => new VpnLocation(location.Name, Array.Empty<string>())).ToList();
                // Raised on the Task.Run thread, not on the thread that built the service.
                AvailableLocationsChanged?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<VpnLocation>>(availableLocations));
            }
            catch (Exception e)
            {
                // A failure leaves the list empty, and nothing retries the load.
                Logger.Warn(e, "Cannot read the locations.");
            }
        }

        private sealed class LocationsSection
        {
            public List<string> Free { get; set; }

            public List<string> Quick { get; set; }
        }
    }
}
