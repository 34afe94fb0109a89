/*
 * Drives the screen for picking a VPN virtual location: it turns the service's available locations
 * into a top-level list, a flattened list for counting and quick picks, and a searchable list, and
 * keeps them in step with the service's change events. Initialize must run first: it fills these
 * lists, starts loading free locations in the background and subscribes to the service's events.
 * SelectedLocation is shared state: when it is non-null, a parent's sublocations are on screen,
 * and GoBack, UpdateLocations and the quick-location filter all check it. Choosing an entry either
 * opens its sublocations, sends the user to the paywall, or sets it as the current location and
 * returns to the main view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Vpn.Client.Interface.Tracking.VL;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Dialogs.Info;
using Velbelor.Client.Interface.Views.Purchase;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Diagnostics;
using Foundation.Vpn;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.VirtualLocation;
using Prism.Commands;
using Prism.Regions;
using Unity;
using NLog;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class SelectVirtualLocationViewModel : ClientViewModelBase
    {
        private static readonly Logger Logger =
            LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compares two virtual locations by the current country name.
        /// </summary>
        private readonly IComparer<VpnLocation> _byCurrentCountry;
        /// <summary>
        /// Raw collection last passed to PopulateVirtualLocations; it becomes DisplayLocations
        /// again whenever the view leaves a sublocation list.
        /// </summary>
        private IReadOnlyCollection<VpnLocation> _locations;
        /// <summary>
        /// Flattened list built by GetAllLocations; it feeds TotalLocationsCount and the code
        /// lookup for quick locations.
        /// </summary>
        private ICollection<VpnLocation> _allLocations;
        /// <summary>
        /// List that UpdateSearch filters; unlike _allLocations it keeps the service's own objects,
        /// so a search hit still carries its sublocations.
        /// </summary>
        private ICollection<VpnLocation> _searchableLocations;
        private ICollection<VpnLocation> _displaySublocations;
        private ICollection<VpnLocation> _searchList;
        private ICollection<VpnLocation> _freeLocations;
        private IReadOnlyCollection<VpnLocation> _displayLocations;
        /// <summary>
        /// Non-null only while a parent's sublocations are displayed; UpdateDisplayLocations sets
        /// and clears it.
        /// </summary>
        private VpnLocation _location;
        private UserType _userType;

        private string _currentLocation;
        private string _windowTitle;
        private string _screenKey;
        private string _searchText;
        private bool _showingSublocations;
        private int _locationCount;
        private bool _isFree;

        /// <summary>
        /// Starts in the top-level state with the same title and screen key that the reset branch
        /// of UpdateDisplayLocations uses.
        /// </summary>
        public SelectVirtualLocationViewModel()
        {
            // Wraps CompareByCountries so that OrderBy can sort sublocations in
            // UpdateDisplayLocations.
            _byCurrentCountry = Comparer<VpnLocation>.Create(CompareByCountries);
            _windowTitle = LocalizedResources.SelectVl_Title;
            _screenKey = "Select.VirtualLocations";
        }

        /// <summary>
        /// Gets the select location command.
        /// </summary>
        public ICommand SelectVirtualLocationCommand
        {
            // Every get returns a new command; this one passes showSubLocations true, so a
            // location with sublocations opens its list instead of being selected.
            get { return new DelegateCommand<UIEventDescription>(DoSelectLocation); }
        }

        /// <summary>
        /// Gets the select location command.
        /// </summary>
        public ICommand SelectFreeVirtualLocationCommand
        {
            // Passes showSubLocations false, so the location is selected directly even if it has
            // sublocations.
            get { return new DelegateCommand<UIEventDescription>(DoSelectFreeLocation); }
        }

        /// <summary>
        /// Get the go premium command
        /// </summary>
        public ICommand GoPremiumCommand
        {
            get { return new DelegateCommand<UIEventDescription>(DoGoPremium); }
        }

        /// <summary>
        /// Gets the view location info command.
        /// </summary>
        public ICommand ShowLocationInfoCommand
        {
            get { return new DelegateCommand<UIEventDescription>(DoShowLocationInfo); }
        }

        /// <summary>
        /// Gets the clear search command.
        /// </summary>
        public ICommand ClearSearchCommand
        {
            get { return new DelegateCommand<UIEventDescription>(DoClearSearch); }
        }

        /// <summary>
        /// Gets or sets the user type.
        /// </summary>
        public UserType UserType
        {
            get { return _userType; }
            set { SetProperty(ref _userType, value); }
        }

        /// <summary>
        /// Indicator if user is free or not.
        /// </summary>
        public bool IsUserFree
        {
            // Set in OnNavigatedTo from UserType; FilterByName reads it to decide how a "ZZ" entry
            // is matched.
            get { return _isFree; }
            set { SetProperty(ref _isFree, value); }
        }

        /// <summary>
        /// Gets or sets the selected location.
        /// </summary>
        public VpnLocation SelectedLocation
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        /// <summary>
        /// Gets or sets the collection of locations being displayed.
        /// </summary>
        public IReadOnlyCollection<VpnLocation> DisplayLocations
        {
            get { return _displayLocations; }
            set { SetProperty(ref _displayLocations, value); }
        }


        public ICollection<VpnLocation> FreeLocations
        {
            get { return _freeLocations; }
            set { SetProperty(ref _freeLocations, value); }
        }

        public bool ShowingSublocations
        {
            get { return _showingSublocations; }
            set
            {
                // QuickLocationsVisible depends on this value, so it is notified as well.
                SetProperty(ref _showingSublocations, value);
                RaisePropertyChanged(nameof(QuickLocationsVisible));
            }
        }

        /// <summary>
        /// True only on the top-level list when at least one quick location exists; a null or empty
        /// list hides it.
        /// </summary>
        public bool QuickLocationsVisible => !ShowingSublocations && QuickLocations != null && QuickLocations.Any();
        public string CurrentLocationCode
        {
            get { return _currentLocation; }
            set { SetProperty(ref _currentLocation, value); }
        }

        public string WindowTitle
        {
            get { return _windowTitle; }
            set { SetProperty(ref _windowTitle, value); }
        }

        public string ScreenKey
        {
            get { return _screenKey; }
            set { SetProperty(ref _screenKey, value); }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // UpdateSearch is passed as the change callback, so the results are recomputed
                // when the text changes.
                SetProperty(ref _searchText, value, UpdateSearch);
            }
        }

        /// <summary>
        /// Gets or sets the a collection of search results.
        /// </summary>
        public ICollection<VpnLocation> SearchResults
        {
            get { return _searchList; }
            set { SetProperty(ref _searchList, value); }
        }

        public ICollection<VpnLocation> QuickLocations
        {
            get { return _displaySublocations; }
            // Also notifies QuickLocationsVisible, because that value depends on this list.
            set { SetProperty(ref _displaySublocations, value); RaisePropertyChanged(nameof(QuickLocationsVisible)); }
        }

        /// <summary>
        /// Gets or sets the total count of locations.
        /// </summary>
        public int TotalLocationsCount
        {
            get { return _locationCount; }
            set { SetProperty(ref _locationCount, value); }
        }

        /// <summary>
        /// Gets or sets the VPN country name resolver.
        /// </summary>
        [Dependency]
        internal static ICountryNameResolver CountryNameResolver { get; set; }

        [Dependency]
        internal IUserService UserService { get; set; }

        /// <summary>
        /// Builds a copy that holds only codes: special codes and the parent's own code are dropped
        /// from the sublocations, then the parent's code is added once at the end. Example: parent
        /// "AB" with sublocations "AB", "X1" and a special one gives AB{X1, AB}. With no
        /// sublocations, the list holds only the parent's own code.
        /// </summary>
        private static VpnLocation CreateSimpleCountry(VpnLocation a)
        {
            if (a.SubLocations.Count > 0)
            {
                var subLocations = a.SubLocations
                    .Where(city => !VpnLocation.IsSpecial(city.Code))
                    .Where(city => city.Code != a.Code)
                    .Select(city => city.Code)
                    .Concat(new[] { a.Code })
                    .ToArray();

                return new VpnLocation(a.Code, subLocations);
            }

            return new VpnLocation(a.Code, new[] { a.Code });
        }

        /// <summary>
        /// Example: input A{A1, A2} and B{}; the simple forms are A{A1, A2, A} and B{B}.
        /// Sublocation codes that are not yet in the result are appended (A1, A2, while A and B are
        /// skipped), then the original special sublocations are added. The result is A, B, A1, A2,
        /// which counts as 4 non-special entries.
        /// </summary>
        private static ICollection<VpnLocation> GetAllLocations(IReadOnlyCollection<VpnLocation> locations)
        {
            var result = locations.Select(CreateSimpleCountry).ToList();
            var special = result.SelectMany(item => item.SubLocations).ToList();
            result.AddRange(special.Where(item => !result.Exists(x => x.Code == item.Code)));
            result.AddRange(locations.SelectMany(item => item.SubLocations).Where(x => VpnLocation.IsSpecial(x.Code)));
            return result;
        }

        /// <summary>
        /// Uses the same three steps as GetAllLocations, but starts from the original objects
        /// rather than CreateSimpleCountry copies, so search results keep their full sublocation
        /// lists.
        /// </summary>
        private static ICollection<VpnLocation> BuildSearchableLocations(IReadOnlyCollection<VpnLocation> locations)
        {
            var result = locations.ToList();
            var special = result.SelectMany(item => item.SubLocations).ToList();
            result.AddRange(special.Where(item => !result.Exists(x => x.Code == item.Code)));
            result.AddRange(locations.SelectMany(item => item.SubLocations).Where(x => VpnLocation.IsSpecial(x.Code)));

            return result;
        }

        /// <summary>
        /// Ordering rules: codes that are equal ignoring case compare as equal; a code whose
        /// remainder after the first two characters is exactly "ZZ" comes first; shorter codes come
        /// before longer ones; codes of equal length are compared by resolved name. Example: "ABZZ"
        /// sorts before "CD", and "CD" sorts before "CDEF".
        /// </summary>
        private static int CompareByCountries(VpnLocation a, VpnLocation b)
        {
            // Always the same
            if (string.Equals(a.Code, b.Code, StringComparison.OrdinalIgnoreCase))
                return 0;

            // No sublocation always first, then sublocations by country name
            if (a.Code.Length > 2 && string.Equals(a.Code.Substring(2), "ZZ", StringComparison.OrdinalIgnoreCase))
                return -1;
            if (b.Code.Length > 2 && string.Equals(b.Code.Substring(2), "ZZ", StringComparison.OrdinalIgnoreCase))
                return 1;

            // Less parts first
            if (a.Code.Length < b.Code.Length)
                return -1;
            if (a.Code.Length > b.Code.Length)
                return 1;

            return string.Compare(
                CountryNameResolver.Resolve(a.Code),
                CountryNameResolver.Resolve(b.Code),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Order matters here. Setting SearchText to null runs UpdateSearch down its empty branch,
        /// so the unset _searchableLocations is never read. PopulateVirtualLocations runs
        /// synchronously up to its first await, so _locations is already set when
        /// UpdateDisplayLocations copies it into DisplayLocations.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // We don't want to show old search results on startup
            SearchText = null;
            SearchResults = new List<VpnLocation>();
            ShowingSublocations = false;

            // Read before the lists are rebuilt; this value drives the initial display and the
            // current code.
            var location = VirtualLocationService.CurrentLocation;

            PopulateVirtualLocations(VirtualLocationService.AvailableLocations);
            // Runs without being awaited; until it finishes, FreeLocations may be null, and
            // IsLocationFree then returns false for every location.
            Task.Run(InitializeQuickLocationsAsync);

            VirtualLocationService.CurrentLocationChanged += UpdateCurrentLocation;
            VirtualLocationService.AvailableLocationsChanged += UpdateLocations;

            UpdateDisplayLocations(location);
            UpdateCurrentLocationCode(location);
        }

        /// <summary>
        /// On failure the error is logged and reported, and FreeLocations keeps whatever value it
        /// had.
        /// </summary>
        private async Task InitializeQuickLocationsAsync()
        {
            try
            {
                var freeLocations = await VirtualLocationService.GetFreeLocationsAsync().ConfigureAwait(false);
                FreeLocations = freeLocations;
            }
            catch (Exception e)
            {
                Logger.Error(e.GetBaseException(), "Failed to initialize quick locations");
                ExceptionPolicy.ReportException(e);
            }
        }

        /// <summary>
        /// This method is async void, so the caller gets no task to observe; every failure must be
        /// caught and logged here.
        /// </summary>
        private async void PopulateVirtualLocations(IReadOnlyCollection<VpnLocation> locations)
        {
            try
            {
                _locations = locations;
                DisplayLocations = _locations;
                _allLocations = GetAllLocations(locations);
                TotalLocationsCount = _allLocations.Where(item => !VpnLocation.IsSpecial(item.Code)).Count();
                _searchableLocations = BuildSearchableLocations(locations);
                var quick = await GetQuickLocationsAsync();
                QuickLocations = quick;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to populate virtual locations {@args}", new object[] { locations });
            }
        }

        /// <summary>
        /// Maps each code from the service to its entry in _allLocations, drops codes with no match
        /// and the location whose sublocations are shown, and keeps the first five in the service's
        /// order.
        /// </summary>
        private async Task<ICollection<VpnLocation>> GetQuickLocationsAsync()
        {
            var codes = await VirtualLocationService.GetQuickLocations();
            return codes.Select(FindLocationByCode)
                        .Where(NotActiveLocation)
                        .Take(5)
                        .ToList();
        }

        private VpnLocation FindLocationByCode(string code)
        {
          // Exact, case-sensitive code match; returns null when no entry matches.
          return _allLocations.FirstOrDefault(location => location.Code == code);
        }

        private bool NotActiveLocation(VpnLocation location)
        {
            return location != null && !location.Equals(SelectedLocation);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));

            base.OnNavigatedTo(navigationContext);
            // Read from the navigation parameters; DoSelectLocation later sends this value with
            // the sublocation view event.
            Notes = (string)navigationContext.Parameters["Notes"];
            TrackUIViewEvent(ScreenKey, null);
            UserType = UserService.UserType;
            // The user type is refreshed on every navigation, so a purchase made elsewhere changes
            // paywall and search behaviour the next time the screen opens.
            IsUserFree = UserType == UserType.Free;
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            // Clearing the text through the property also empties SearchResults through
            // UpdateSearch.
            SearchText = null;
        }

        /// <summary>
        /// Inside a sublocation list, back returns to the top-level list and re-tracks the screen
        /// view; only from the top level does it leave for the main view.
        /// </summary>
        protected override void GoBack(UIEventDescription description)
        {
            TrackUIClickEvent(description);

            if (SelectedLocation != null)
            {
                UpdateDisplayLocations(VirtualLocationService.CurrentLocation);
                TrackUIViewEvent(ScreenKey, null);
                return;
            }

            NavigationService.Navigate(nameof(MainView));
        }

        private void DoGoPremium(UIEventDescription eventDescription)
        {
            // Premium users get no action; every other user type goes on to the paywall.
            if (UserType == UserType.Premium) return;

            AnalyticsService.ScreenView("Premium.From.VirtualLocation");
            TrackUIClickEvent(eventDescription);

            var param = new NavigationParameters
            {
                {"Notes", eventDescription.Placement},
                {"PaywallType", Enums.PaywallType.Location}
            };
            NavigateTo<StripeWebView>(param);
        }

        /// <summary>
        /// Any change to the current location resets the view to the top-level list, because
        /// showSublocations defaults to false.
        /// </summary>
        private void UpdateCurrentLocation(object sender, ValueEventArgs<VpnLocation> e)
        {
            UpdateDisplayLocations(e.Value);
            UpdateCurrentLocationCode(e.Value);
        }

        /// <summary>
        /// The rebuild shows the top-level list; if a parent was open, its stored SelectedLocation
        /// object is shown again, or the top level stays if that object has no sublocations.
        /// </summary>
        private void UpdateLocations(object sender, ValueEventArgs<IReadOnlyCollection<VpnLocation>> e)
        {
            PopulateVirtualLocations(e.Value);

            if (SelectedLocation != null)
            {
                UpdateDisplayLocations(SelectedLocation, SelectedLocation.SubLocations.Any());
            }
        }

        private void DoSelectFreeLocation(UIEventDescription eventDescription)
        {
            DoSelectLocation(eventDescription, false);
        }

        private void DoSelectLocation(UIEventDescription eventDescription)
        {
            DoSelectLocation(eventDescription, true);
        }

        /// <summary>
        /// A parameter that is not a VpnLocation is ignored before anything is tracked; after
        /// tracking, the branches below decide between opening sublocations, showing the paywall
        /// and selecting the location.
        /// </summary>
        private void DoSelectLocation(UIEventDescription eventDescription, bool showSubLocations)
        {
            Check.NotNull(eventDescription, nameof(eventDescription));

            var parameter = eventDescription.Parameter as VpnLocation;
            if (parameter == null)
                return;

            AnalyticsService.ScreenView("VpnLocation." + parameter.Code);
            eventDescription.Notes = parameter.Code.ToLowerInvariant();
            TrackUIClickEvent(eventDescription);

            var selectLocation = DataContract.Create<IVirtualLocationSelected>();
            selectLocation.Location = parameter.Code;
            EventTracker.Track(selectLocation);

            if (parameter.SubLocations.Any() && showSubLocations)
            {
                // The search is cleared so that the sublocation list is not hidden behind old
                // results.
                SearchText = null;
                UpdateDisplayLocations(parameter, true);

                TrackUIViewEvent(ScreenKey, Notes);
                return;
            }

            // The paywall applies unless the code is "ZZ", the user is Premium, or the location is
            // in FreeLocations. Example: a Free user choosing a location absent from
            // FreeLocations, or choosing before the free list has loaded, is sent to the paywall.
            if (!string.Equals(parameter.Code, "ZZ", StringComparison.OrdinalIgnoreCase) &&
                UserType != UserType.Premium &&
                !IsLocationFree(parameter))
            {
                var param = new NavigationParameters
                {
                    {"Notes", ScreenKey},
                    {"PaywallType", Enums.PaywallType.Location}
                };
                NavigateTo<StripeWebView>(param);
                return;
            }

            VirtualLocationService.CurrentLocation = parameter;
            NavigateTo<MainView>("");
        }

        /// <summary>
        /// Shows the parent's sublocations, sorted with _byCurrentCountry into a new array, only
        /// when showSublocations is true and parent is non-null; any other call resets the title,
        /// screen key and list to the top-level state.
        /// </summary>
        private void UpdateDisplayLocations(VpnLocation parent, bool showSublocations = false)
        {
            if (showSublocations && parent != null)
            {
                SelectedLocation = parent;
                DisplayLocations = parent.SubLocations.OrderBy(item => item, _byCurrentCountry).ToArray();
                WindowTitle = CountryNameResolver.Resolve(parent.Code);
                ScreenKey = string.Format(CultureInfo.InvariantCulture, "Select.VLSubLocations.{0}", parent.Code.ToLowerInvariant());
                ShowingSublocations = true;

                return;
            }

            SelectedLocation = null;
            DisplayLocations = _locations;
            WindowTitle = LocalizedResources.SelectVl_Title;
            ScreenKey = "Select.VirtualLocations";
            ShowingSublocations = false;
        }

        private bool IsLocationFree(VpnLocation location)
        {
            // Matches by code only, so an entry from FreeLocations counts even when it is a
            // different object.
            return FreeLocations != null && FreeLocations.Any(y => y.Code == location.Code);
        }
        
        private void UpdateCurrentLocationCode(VpnLocation location)
        {
            CurrentLocationCode = location?.Code;
        }

        private void DoShowLocationInfo(UIEventDescription eventDescription)
        {
            TrackUIClickEvent(eventDescription);
            DialogService.Show<LocationInfoDialog>();
        }

        /// <summary>
        /// Blank queries match everything. For Free users a "ZZ" entry is tested against a fixed
        /// string instead of a resolved name; all other entries use a culture-aware,
        /// case-insensitive prefix test on the resolved name. Example: for a resolved name "United
        /// Kingdom", the query "uni" matches but "king" does not.
        /// </summary>
        private bool FilterByName(VpnLocation location, string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return true;
            if (IsUserFree && location.Code.Equals("ZZ", StringComparison.OrdinalIgnoreCase))
                return "Vpn.Client.Interface.VirtualLocations.ZZ".StartsWith(query, StringComparison.CurrentCultureIgnoreCase);
            return (CountryNameResolver.Resolve(location.Code).StartsWith(query, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Null or empty text gives an empty list. Text made only of whitespace is not empty, and
        /// FilterByName accepts every entry for it, so it returns the whole searchable list.
        /// </summary>
        private void UpdateSearch()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                SearchResults = _searchableLocations.Where(NameContainsSearchText).ToList();
                return;
            }

            SearchResults = new List<VpnLocation>();
        }

        private bool NameContainsSearchText(VpnLocation location)
        {
            return FilterByName(location, SearchText);
        }

        private void DoClearSearch(UIEventDescription eventDescription)
        {
            TrackUIClickEvent(eventDescription);
            // An empty string takes the same branch in UpdateSearch as null, so the results are
            // cleared.
            SearchText = string.Empty;
        }
    }
}
