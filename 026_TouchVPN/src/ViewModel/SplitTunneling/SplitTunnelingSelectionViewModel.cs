/*
 * Backs a split tunneling screen where the user builds a list of websites and applications that
 * either bypass the VPN or are routed through it. On navigation it reads the list type and flags
 * from the navigation parameters and fills SelectedItems from the matching settings lists. It then
 * enumerates desktop and UWP applications in parallel, caches them, and shows those not already
 * selected as a filtered view headed by an "add website" placeholder. Adding or removing entries
 * edits SelectedItems and rebuilds the available list from the cache. The IsSelectionChanged and
 * ApplyChanges overrides compare SelectedItems with the settings and write them back.
 */
namespace TouchVPN.ViewModel.SplitTunneling
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Data;
    using System.Windows.Input;

    using global::NLog;

    using Mystique.Extensions;
    using Mystique.Infrastructure.InstalledPackagesInfo;
    using Mystique.Infrastructure.MystiqueSettings;
    using Mystique.Infrastructure.UserSettings;
    using Mystique.Navigation;
    using Mystique.Shared;
    using Mystique.Storage.Sdk;
    using Mystique.UI.Behaviors.Tracking;
    using Mystique.Vpn;

    using Prism.Commands;
    using Prism.Regions;
    using Prism.Services.Dialogs;

    using TouchVPN.Enums;
    using TouchVPN.Properties;
    using TouchVPN.ViewModel.Screen;

    public class SplitTunnelingSelectionViewModel : SettingsViewModelBase
    {
        private readonly IDialogService dialogService;

        private readonly IVpnConnectionService vpnConnectionService;

        private readonly ILogger logger;

        private ISettingsProvider settingsProvider;

        /// <summary>
        /// Used by IsSelectionChanged to compare items after both sides are sorted by Type and
        /// Name.
        /// </summary>
        private static readonly IEqualityComparer<SplitTunnelingSelectionItem> ChangesComparer = new SplitTunnelingSelectionItemFullComparer();

        private CollectionView items;

        private ObservableCollection<SplitTunnelingSelectionItem> selectedItems;

        /// <summary>
        /// Every enumerated application, including ones already selected, so RefreshItemsCollection
        /// can rebuild the available list without enumerating again.
        /// </summary>
        private List<SplitTunnelingSelectionItem> cachedAppList;

        /// <summary>
        /// Action passed in through navigation; ApplyChanges runs it only when
        /// splitTunnelingIsSelectionChanged is also true.
        /// </summary>
        private Action applyChangesAction;

        private SplitTunnelingSelectionType type;

        private string searchText;

        private string splitTunnelingSelectionScreenTitle;

        private bool isReady;

        private bool showSystemApps;

        private bool isDeleted;

        /// <summary>
        /// Read from the navigation parameters, not computed here; it drives both the reconnect
        /// check and whether applyChangesAction runs.
        /// </summary>
        private bool splitTunnelingIsSelectionChanged;

        public SplitTunnelingSelectionViewModel(
            IDialogService dialogService,
            ILocationStorage locationStorage,
            ISettingsProvider settingsProvider,
            INavigationService navigationService,
            IVpnConnectionService vpnConnectionService,
            ILogger logger)
            : base(navigationService, vpnConnectionService, locationStorage, settingsProvider)
        {
            this.dialogService = dialogService;
            this.settingsProvider = settingsProvider;
            this.vpnConnectionService = vpnConnectionService;
            this.logger = logger;
        }

        /// <summary>
        /// Keys the caller uses to pass the list type, the changed flag and the apply action in the
        /// navigation parameters.
        /// </summary>
        internal const string SplitTunnelingSelectionTypeKey = "SplitTunnelingSelectionType";

        internal const string SplitTunnelingIsSelectionChangedKey = "SplitTunnelingIsSelectionChanged";

        internal const string ApplyChangesActionKey = "ApplyChangesAction";

        /// <summary>
        /// Both commands are expression-bodied, so each read of the property builds a new
        /// DelegateCommand.
        /// </summary>
        public ICommand ClearSearchCommand => new DelegateCommand(this.ClearSearchCommandExecuted);

        public ICommand AddItemCommand => new DelegateCommand<UIEventDescription>(this.AddItemCommandExecuted);

        public SplitTunnelingSelectionType Type
        {
            get { return this.type; }
            set { this.SetProperty(ref this.type, value, nameof(Type)); }
        }

        public string SearchText
        {
            get
            {
                return this.searchText;
            }
            set
            {
                // A changed search term re-runs FilterItem over the current view.
                this.SetProperty(ref this.searchText, value, () => this.Items.Refresh(), nameof(SearchText));
            }
        }

        public string SplitTunnelingSelectionScreenTitle
        {
            get
            {
                return this.splitTunnelingSelectionScreenTitle;
            }

            set
            {
                this.SetProperty(
                    ref this.splitTunnelingSelectionScreenTitle,
                    value,
                    () => this.Items.Refresh(),
                    nameof(SplitTunnelingSelectionScreenTitle));
            }
        }

        public bool IsReady
        {
            get { return this.isReady; }
            set { this.SetProperty(ref this.isReady, value, nameof(IsReady)); }
        }

        public bool ShowSystemApps
        {
            get { return this.showSystemApps; }
            // Changing this reloads the whole application list, because the UWP enumeration is
            // filtered by this flag.
            set { this.SetProperty(ref this.showSystemApps, value, this.LoadApplications, nameof(ShowSystemApps)); }
        }

        public CollectionView Items
        {
            get { return this.items; }
            set { this.SetProperty(ref this.items, value, nameof(Items)); }
        }

        public ObservableCollection<SplitTunnelingSelectionItem> SelectedItems
        {
            get { return this.selectedItems; }
            set { this.SetProperty(ref this.selectedItems, value, nameof(SelectedItems)); }
        }
        
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));

            base.OnNavigatedTo(navigationContext);

            // Resets per-visit state so the screen shows an empty, not-ready list until
            // LoadApplications finishes.
            this.IsReady = false;
            this.SearchText = null;
            this.Items = new CollectionView(Array.Empty<SplitTunnelingSelectionItem>());
            // All three values come from the caller by key; this view model does not decide the
            // list type itself.
            this.Type = navigationContext.Parameters.GetOrDefault<SplitTunnelingSelectionType>(SplitTunnelingSelectionTypeKey);
            this.applyChangesAction = navigationContext.Parameters.GetOrDefault<Action>(ApplyChangesActionKey);
            this.splitTunnelingIsSelectionChanged = navigationContext.Parameters.GetOrDefault<bool>(SplitTunnelingIsSelectionChangedKey);

            try
            {
                // Domains and processes from the settings are wrapped in items that call back to
                // OnChanged and OnDelete; a missing settings list is treated as empty.
                if (this.Type == SplitTunnelingSelectionType.BypassVpn)
                {
                    this.SplitTunnelingSelectionScreenTitle = Resources.SplitTunnelingControl_ByPassVpn;
                    var d = this.settingsProvider.BypassedDomains ?? new ObservableCollection<BypassedDomain>();
                    var c = this.settingsProvider.BypassedProcesses ?? new ObservableCollection<BypassedProcess>();
                    this.SelectedItems = new
                        ObservableCollection<
                            SplitTunnelingSelectionItem>(
                            d.Select(
                                    x => new SplitTunnelingSelectionItem(
                                        x,
                                        this.OnChanged,
                                        this.OnDelete))
                                .Union(
                                c?.Select(
                                    x => new SplitTunnelingSelectionItem(
                                        x,
                                        this.OnChanged,
                                        this.OnDelete))));
                }
                else if (this.Type == SplitTunnelingSelectionType.RouteViaVpn)
                {
                    this.SplitTunnelingSelectionScreenTitle = Resources.SplitTunnelingControl_RouteViaVpn;
                    var d = this.settingsProvider.RoutedDomains ?? new ObservableCollection<RoutedDomain>();
                    var c = this.settingsProvider.RoutedProcesses ?? new ObservableCollection<RoutedProcess>();
                    this.SelectedItems = new
                        ObservableCollection<
                            SplitTunnelingSelectionItem>(
                            d.Select(
                                    x => new SplitTunnelingSelectionItem(
                                        x,
                                        this.OnChanged,
                                        this.OnDelete))
                                .Union(
                                c?.Select(
                                    x => new SplitTunnelingSelectionItem(
                                        x,
                                        this.OnChanged,
                                        this.OnDelete))));
                }
            }
            catch (MystiqueSettingsException e)
            {
                // Errors are only logged, so SelectedItems keeps its previous value and loading
                // continues below.
                this.logger.Error(e, "Something went wrong during getting the split tunneling settings.");
            }
            catch (Exception e)
            {
                this.logger.Error(e);
            }

            // Runs before LoadApplications so the reconnect state is known while the application
            // list is still loading.
            this.CheckIsReconnectRequired();
            this.LoadApplications();
        }

        protected override void CheckIsReconnectRequired()
        {
            // Reconnect is required only when the VPN is connected and the caller reported a
            // changed selection; if either is false, no reconnect is asked for.
            this.IsReconnectRequired = this.vpnConnectionService.ConnectionState.Equals(VpnConnectionState.Connected)
                                       && this.splitTunnelingIsSelectionChanged;

            if (this.IsReconnectRequired)
            {
                // A fresh reconnect requirement clears any earlier refusal so the user is asked
                // again.
                this.IsReconnectDeclined = false;
            }
        }

        /// <summary>
        /// Rebuilds the saved list from the settings with no callbacks and compares it with
        /// SelectedItems. For example, saved [process "x", domain "a"] and selected [domain "a",
        /// process "x"] sort to the same order, so this returns false.
        /// </summary>
        protected override bool IsSelectionChanged()
        {
            var newSelectedItems = new List<SplitTunnelingSelectionItem>();

            if (this.Type == SplitTunnelingSelectionType.BypassVpn)
            {
                // Union drops only items that the item type's own equality treats as equal; a
                // missing settings list becomes an empty one.
                newSelectedItems = new List<SplitTunnelingSelectionItem>(
                    (this.settingsProvider.BypassedDomains?.Select(x => new SplitTunnelingSelectionItem(x, null, null)) ?? new List<SplitTunnelingSelectionItem>()).Union(
                        this.settingsProvider.BypassedProcesses?.Select(
                            x => new SplitTunnelingSelectionItem(x, null, null)) ?? new List<SplitTunnelingSelectionItem>()));
            }
            else if (this.Type == SplitTunnelingSelectionType.RouteViaVpn)
            {
                newSelectedItems = new List<SplitTunnelingSelectionItem>(
                    (this.settingsProvider.RoutedDomains?.Select(x => new SplitTunnelingSelectionItem(x, null, null)) ?? new List<SplitTunnelingSelectionItem>()).Union(
                        this.settingsProvider.RoutedProcesses?.Select(
                            x => new SplitTunnelingSelectionItem(x, null, null)) ?? new List<SplitTunnelingSelectionItem>()));
            }

            // For equality compare needs each value in one order  
            newSelectedItems = newSelectedItems.OrderBy(x => x.Type)
                                                          .ThenBy(x => x.Name)
                                                          .ToList();

            // SequenceEqual is order-sensitive, which is why both sides are sorted the same way
            // first; if the type matched neither branch, any selected item counts as a change.
            return !this.SelectedItems.OrderBy(x => x.Type)
                                                    .ThenBy(x => x.Name)
                                                    .ToList().SequenceEqual(newSelectedItems, ChangesComparer);
        }

        /// <summary>
        /// Any exception is logged and swallowed, so a failed save leaves the settings partly or
        /// wholly unchanged without telling the caller.
        /// </summary>
        protected override void ApplyChanges()
        {
            try
            {
                // The caller's action runs before the new lists are written to the settings.
                if (this.splitTunnelingIsSelectionChanged && this.applyChangesAction != null)
                {
                    this.applyChangesAction.Invoke();
                }

                if (this.Type == SplitTunnelingSelectionType.BypassVpn)
                {
                    // SelectedItems is split by item type into the separate domain and process
                    // settings lists for the current mode.
                    this.settingsProvider.BypassedDomains = this.SelectedItems.Where(x => x.Type == SplitTunnelingSelectionItemType.Domain).Select(x => x.ToBypassedDomain()).ToList();
                    this.settingsProvider.BypassedProcesses = this.SelectedItems.Where(x => x.Type == SplitTunnelingSelectionItemType.Process).Select(x => x.ToBypassedProcess()).ToList();
                }
                else if (this.Type == SplitTunnelingSelectionType.RouteViaVpn)
                {
                    this.settingsProvider.RoutedDomains = this.SelectedItems.Where(x => x.Type == SplitTunnelingSelectionItemType.Domain).Select(x => x.ToRoutedDomain()).ToList();
                    this.settingsProvider.RoutedProcesses = this.SelectedItems.Where(x => x.Type == SplitTunnelingSelectionItemType.Process).Select(x => x.ToRoutedProcess()).ToList();
                }
            }
            catch (MystiqueSettingsException we)
            {
                this.logger.Error(we, "Something went wrong during setting the split tunneling settings.");
            }
            catch (Exception e)
            {
                this.logger.Error(e);
            }
        }

        /// <summary>
        /// Static so it can run on a thread pool thread through Task.Run; it passes this assembly's
        /// manifest module name to the enumeration.
        /// </summary>
        private static IEnumerable<SplitTunnelingSelectionItem> GetUserApplicationsLocal()
        {
            var apps = new List<SplitTunnelingSelectionItem>();
            try
            {
                foreach (var appInfo in
                    PackagesInfo.EnumerateUserApplications(typeof(SplitTunnelingSelectionViewModel).Assembly.ManifestModule.Name))
                {
                    var appItem = new SplitTunnelingSelectionItem
                    {
                        Name = appInfo.Name,
                        Key = appInfo.FilePath,
                        Icon = FileIcon.ExtractIcon(appInfo.IconSource),
                        Type = SplitTunnelingSelectionItemType.Process
                    };
                    apps.Add(appItem);
                }
            }
            catch (Exception)
            {
            }

            return apps;
        }

        /// <summary>
        /// Builds the available list from a fresh enumeration and replaces Items with a new
        /// filtered view. async void, so callers cannot await it; IsReady reports when it has
        /// finished.
        /// </summary>
        private async void LoadApplications()
        {
            try
            {
                this.IsReady = false;
                // The cache is refilled by EnumerateUserApplicationsAsync during the await below.
                this.cachedAppList = new List<SplitTunnelingSelectionItem>();
                // ConfigureAwait(true) resumes on the captured context, so Items and Filter are
                // set on the thread that started the load.
                var result = new ObservableCollection<SplitTunnelingSelectionItem>((await this.EnumerateUserApplicationsAsync().ConfigureAwait(true)).OrderBy(x => x.Name));
                // The placeholder at index 0 has type Domain; AddItemCommandExecuted treats any
                // Domain item as a request to open the add-website dialog. Its caption depends on
                // the list type.
                result.Insert(
                    0,
                    new SplitTunnelingSelectionItem()
                    {
                        Name = this.Type.Equals(SplitTunnelingSelectionType.BypassVpn)
                                   ? Resources.SplitTunnelingSelectionView_AddWebsiteBypassVpn
                                   : Resources.SplitTunnelingSelectionView_AddWebsiteRouteViaVpn,
                        Type = SplitTunnelingSelectionItemType.Domain
                    });

                // Each new collection gets its own default view, so the filter must be assigned
                // again.
                this.Items = (CollectionView)CollectionViewSource.GetDefaultView(result);
                this.Items.Filter = this.FilterItem;
            }
            catch (Exception)
            {
                // Clearing the cache makes the next RefreshItemsCollection do a full reload
                // instead of using a partial list.
                this.cachedAppList.Clear();
            }
            finally
            {
                // Set even after a failure so the screen never stays in the loading state.
                this.IsReady = true;
            }
        }

        /// <summary>
        /// Returns applications not already selected, while caching all of them. Selection is
        /// matched by Name, not by Key: if "Notepad" is selected, an application named "Notepad" is
        /// cached but left out of the result.
        /// </summary>
        private async Task<IEnumerable<SplitTunnelingSelectionItem>> EnumerateUserApplicationsAsync()
        {
            var apps = new List<SplitTunnelingSelectionItem>();

            // Both enumerations run at the same time on the thread pool; each swallows its own
            // errors and returns a possibly empty list.
            var getUserApplicationsLocalTask = Task.Run(GetUserApplicationsLocal);
            var getUwpApplicationsLocalAsyncTask = Task.Run(this.GetUwpApplicationsLocalAsync);

            // ConfigureAwait(false) means the loop below may run off the UI thread. It only fills
            // plain lists.
            await Task.WhenAll(getUserApplicationsLocalTask, getUwpApplicationsLocalAsyncTask).ConfigureAwait(false);

            // Lazy query over SelectedItems, evaluated again for each Contains call; null
            // SelectedItems means nothing is excluded.
            var names = this.SelectedItems?.Where(x => x.Type == SplitTunnelingSelectionItemType.Process).Select(x => x.Name).Where(x => x != null);
            foreach (var app in getUserApplicationsLocalTask.Result.Union(getUwpApplicationsLocalAsyncTask.Result))
            {
                this.cachedAppList.Add(app);
                if (names == null || !names.Contains(app.Name))
                {
                    apps.Add(app);
                }
            }

            return apps;
        }

        /// <summary>
        /// UWP icons are read as raw file bytes, while desktop icons go through
        /// FileIcon.ExtractIcon. One unreadable icon ends the loop and keeps only the items
        /// gathered so far.
        /// </summary>
        private async Task<IEnumerable<SplitTunnelingSelectionItem>> GetUwpApplicationsLocalAsync()
        {
            var result = new List<SplitTunnelingSelectionItem>();
            try
            {
                // ShowSystemApps is passed through, so toggling it changes which packages are
                // listed.
                var apps = await PackagesInfo.EnumerateUwpApplicationsAsync(this.ShowSystemApps).ConfigureAwait(false);
                foreach (var appInfo in apps)
                {
                    var appItem = new SplitTunnelingSelectionItem
                    {
                        Name = appInfo.Name,
                        Key = appInfo.FilePath,
                        Icon = File.ReadAllBytes(appInfo.IconSource),
                        Type = SplitTunnelingSelectionItemType.Process
                    };
                    result.Add(appItem);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Filter for Items: an empty or whitespace search shows everything, the placeholder
        /// included. Otherwise it keeps names that contain the term, ignoring case, so "note"
        /// matches "Notepad".
        /// </summary>
        private bool FilterItem(object item)
        {
            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                return true;
            }

            return ((SplitTunnelingSelectionItem)item).Name.Contains(this.SearchText, StringComparison.CurrentCultureIgnoreCase);
        }

        private void AddItemCommandExecuted(UIEventDescription obj)
        {
            // The command parameter carries the clicked list entry; entries of other types are
            // ignored.
            if (obj.Parameter is SplitTunnelingSelectionItem item)
            {
                if (item.Type == SplitTunnelingSelectionItemType.Domain)
                {
                    // The list type is passed so the dialog knows which list the website is added
                    // to.
                    var dialogParameters = new DialogParameters { { "type", this.Type } };

                    this.dialogService.ShowDialog(
                        "AddDomainDialog",
                        dialogParameters,
                        result =>
                            {
                                var domain = result.Parameters.GetValue<string>("domain");
                                // A cancelled or empty dialog result adds nothing.
                                if (string.IsNullOrEmpty(domain))
                                {
                                    return;
                                }

                                // A domain already in the list, compared without regard to case,
                                // is not added again; "Example.com" and "example.com" count as the
                                // same.
                                var existingItem = this.SelectedItems
                                    .FirstOrDefault(x => x.Type == SplitTunnelingSelectionItemType.Domain &&
                                                         string.Equals(x.Name, domain, StringComparison.OrdinalIgnoreCase));

                                if (existingItem != null)
                                {
                                    return;
                                }

                                var items = this.SelectedItems;
                                // For domains the name and key are both the entered text; the
                                // available list is not rebuilt because domains never appear in
                                // it.
                                items.Add(
                                    new SplitTunnelingSelectionItem(true, this.OnChanged, this.OnDelete)
                                    {
                                        Name = domain,
                                        Key = domain,
                                        Type = SplitTunnelingSelectionItemType.Domain
                                    });
                            });

                    return;
                }

                if (item.Type == SplitTunnelingSelectionItemType.Process)
                {
                    // The selected application is copied into a new item with the delete callback,
                    // and the list is rebuilt so it disappears from the available entries.
                    this.SelectedItems.Add(
                        new SplitTunnelingSelectionItem(true, this.OnChanged, this.OnDelete)
                        {
                            Name = item.Name,
                            Key = item.Key,
                            Icon = item.Icon,
                            Type = SplitTunnelingSelectionItemType.Process
                        });

                    this.RefreshItemsCollection();
                }
            }
        }

        private void OnChanged(SplitTunnelingSelectionItem item)
        {
        }

        /// <summary>
        /// Domains are removed only after the user confirms in a dialog; processes are removed at
        /// once and return to the available list.
        /// </summary>
        private void OnDelete(SplitTunnelingSelectionItem item)
        {
            // Reset before the dialog so it is true only when this deletion was confirmed with OK.
            this.isDeleted = false;

            if (item.Type == SplitTunnelingSelectionItemType.Domain)
            {
                var dialogParameters = new DialogParameters { { "domain", item.Name } };

                this.dialogService.ShowDialog(
                    "DeleteDomainDialog",
                    dialogParameters,
                    result =>
                    {
                        // Any result other than OK, including closing the dialog, keeps the
                        // domain.
                        if (result.Result.Equals(ButtonResult.OK))
                        {
                            this.SelectedItems.Remove(item);

                            this.isDeleted = true;
                        }
                    });

                return;
            }

            if (item.Type == SplitTunnelingSelectionItemType.Process)
            {
                this.SelectedItems.Remove(item);

                this.RefreshItemsCollection();
            }
        }

        /// <summary>
        /// Falls back to a full reload while a load is unfinished or the cache is empty; otherwise
        /// it rebuilds the same view LoadApplications makes, from the cache only.
        /// </summary>
        private void RefreshItemsCollection()
        {
            if (!this.IsReady || this.cachedAppList.Count == 0)
            {
                this.LoadApplications();
            }
            else
            {
                var names = this.SelectedItems
                                    .Where(x => x.Type == SplitTunnelingSelectionItemType.Process)
                                    .Select(x => x.Name).Where(x => x != null);
                var apps = new List<SplitTunnelingSelectionItem>();
                foreach (var app in this.cachedAppList)
                {
                    // As in EnumerateUserApplicationsAsync, applications are excluded by Name, so
                    // two applications with the same name are hidden together.
                    if (!names.Contains(app.Name))
                    {
                        apps.Add(app);
                    }
                }

                var result = new ObservableCollection<SplitTunnelingSelectionItem>(apps.OrderBy(x => x.Name));
                result.Insert(
                    0,
                    new SplitTunnelingSelectionItem()
                    {
                        Name = this.Type.Equals(SplitTunnelingSelectionType.BypassVpn)
                                   ? Resources.SplitTunnelingSelectionView_AddWebsiteBypassVpn
                                   : Resources.SplitTunnelingSelectionView_AddWebsiteRouteViaVpn,
                        Type = SplitTunnelingSelectionItemType.Domain
                    });

                this.Items = (CollectionView)CollectionViewSource.GetDefaultView(result);
                this.Items.Filter = this.FilterItem;
            }
        }

        private void ClearSearchCommandExecuted()
        {
            // Setting an empty string triggers the SearchText refresh, and FilterItem then lets
            // every item through.
            this.SearchText = string.Empty;
        }
    }
}
