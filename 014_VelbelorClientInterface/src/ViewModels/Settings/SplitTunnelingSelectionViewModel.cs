// Ported from 026 (TouchVPN.ViewModel.SplitTunneling.SplitTunnelingSelectionViewModel) for
// SplitTunnelingSelectionView, which SplitTunnelingViewModel opens: edits the domains and
// applications of the bypass or route-via-VPN list and saves them when the user leaves. Domains are
// added with AddDomainDialog and removed after DeleteDomainDialog; applications are removed at once.
// 014 has no enumeration of installed applications, so the list holds the stored entries only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Foundation.Annotations;
using NLog;
using Prism.Commands;
using Prism.Regions;
using Velbelor.Client.Interface.Views.Dialogs;
using Velbelor.Client.Interface.Views.Settings;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels.SplitTunneling;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.UserSettings;
using SplitTunnelingParameters = Vpn.Client.Interface.ViewModels.SplitTunneling.NavigationParameters;

namespace Velbelor.Client.Interface.ViewModels.Settings
{
    /// <summary>
    /// Builds its state in OnNavigatedTo from the list chosen by Type. It writes the edited list
    /// back to the user settings in the ApplyChanges override.
    /// </summary>
    internal sealed class SplitTunnelingSelectionViewModel : SettingsViewModelBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IUserSettingsService userSettingsService;
        /// <summary>
        /// Holds every entry of the current list, domains and applications together, enabled or
        /// not. It is replaced on each navigation.
        /// </summary>
        private ObservableCollection<SplitTunnelingSelectionItem> selectedItems = new ObservableCollection<SplitTunnelingSelectionItem>();
        /// <summary>
        /// The filtered view over selectedItems that the screen binds to. It is rebuilt whenever
        /// selectedItems is replaced.
        /// </summary>
        private ICollectionView items;
        /// <summary>
        /// A handler from the navigating caller. ApplyChanges runs it only when the caller's change
        /// flag was set.
        /// </summary>
        private Action applyChangesAction;
        private SplitTunnelingSelectionType type;
        private string searchText;
        private string splitTunnelingSelectionScreenTitle;
        /// <summary>
        /// Set only from the navigation parameters. Adding or deleting entries on this screen never
        /// changes it.
        /// </summary>
        private bool splitTunnelingIsSelectionChanged;

        public SplitTunnelingSelectionViewModel(IUserSettingsService userSettingsService, IReconnectService reconnectService)
            : base(reconnectService)
        {
            this.userSettingsService = Check.NotNull(userSettingsService, nameof(userSettingsService));
        }

        public ICommand ClearSearchCommand => new DelegateCommand(() => SearchText = string.Empty);

        /// <summary>
        /// The parameter describes the clicked control and is passed on for click tracking.
        /// </summary>
        public ICommand AddItemCommand => new DelegateCommand<UIEventDescription>(AddItem);

        public SplitTunnelingSelectionType Type
        {
            get => type;
            set => SetProperty(ref type, value);
        }

        public string SearchText
        {
            get => searchText;
            // Changing the search text re-runs the filter. Items is null before the first
            // navigation, hence the null check.
            set => SetProperty(ref searchText, value, () => Items?.Refresh());
        }

        public string SplitTunnelingSelectionScreenTitle
        {
            get => splitTunnelingSelectionScreenTitle;
            set => SetProperty(ref splitTunnelingSelectionScreenTitle, value);
        }

        public ICollectionView Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        public ObservableCollection<SplitTunnelingSelectionItem> SelectedItems
        {
            get => selectedItems;
            set => SetProperty(ref selectedItems, value);
        }

        /// <summary>
        /// Type has to be read before the title and the stored list, because both depend on it.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));
            base.OnNavigatedTo(navigationContext);

            // Cleared so a query from an earlier visit does not hide rows.
            SearchText = null;
            Type = navigationContext.Parameters.GetOrDefault<SplitTunnelingSelectionType>(SplitTunnelingSelectionView.NavigationParamKey);
            applyChangesAction = navigationContext.Parameters.GetOrDefault<Action>(SplitTunnelingSelectionView.NavigationBackHandlerKey);
            splitTunnelingIsSelectionChanged = navigationContext.Parameters.GetOrDefault<bool>(SplitTunnelingSelectionView.NavigationSelectionChangedKey);

            try
            {
                SplitTunnelingSelectionScreenTitle = Type == SplitTunnelingSelectionType.BypassVpn
                    ? LocalizedResources.UiEvent_LabelBypassVpn
                    : LocalizedResources.UiEvent_LabelRouteViaVpn;
                // If reading the settings throws, the error is logged and SelectedItems keeps its
                // previous collection (empty on first use). The view below is still built.
                SelectedItems = new ObservableCollection<SplitTunnelingSelectionItem>(LoadStoredItems(OnDelete));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Something went wrong during getting the split tunneling settings.");
            }

            // The default view belongs to the new collection, so the filter must be attached again
            // after each navigation.
            Items = CollectionViewSource.GetDefaultView(SelectedItems);
            Items.Filter = FilterItem;
            // Runs after the change flag is read, because the result depends on it.
            CheckIsReconnectRequired();
        }

        protected override void CheckIsReconnectRequired()
        {
            // A reconnect is required only while connected and when the caller flagged a change.
            // For example, connected with the flag false gives false, and disconnected with the
            // flag true also gives false.
            IsReconnectRequired = ConnectionStateInfo.State == ConnectionState.Connected && splitTunnelingIsSelectionChanged;

            if (IsReconnectRequired)
            {
                // Clears an earlier refusal so the reconnect question applies afresh.
                IsReconnectDeclined = false;
            }
        }

        // The base requires it; the reconnect question above rests on the caller's flag alone.
        protected override bool IsSelectionChanged() => splitTunnelingIsSelectionChanged;

        /// <summary>
        /// The caller's handler runs first. Then the entire list of the current Type is
        /// overwritten, while the other list type stays as stored. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        protected override void ApplyChanges()
        {
            try
            {
                if (splitTunnelingIsSelectionChanged && applyChangesAction != null)
                {
                    applyChangesAction.Invoke();
                }

                var domains = SelectedItems.Where(x => x.Type == SplitTunnelingSelectionItemType.Domain).ToList();
                var processes = SelectedItems.Where(x => x.Type == SplitTunnelingSelectionItemType.Process).ToList();

                // A Type other than these two writes nothing.
                if (Type == SplitTunnelingSelectionType.BypassVpn)
                {
                    userSettingsService.ExcludedDomainsList.Value = domains.Select(x => x.ToExcludedDomain()).ToList();
                    userSettingsService.ExcludedProcessesList.Value = processes.Select(x => x.ToExcludedProcess()).ToList();
                }
                else if (Type == SplitTunnelingSelectionType.RouteViaVpn)
                {
                    userSettingsService.RoutedDomainsList.Value = domains.Select(x => x.ToRoutedDomain()).ToList();
                    userSettingsService.RoutedProcessesList.Value = processes.Select(x => x.ToRoutedProcess()).ToList();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Something went wrong during setting the split tunneling settings.");
            }
        }

        /// <summary>
        /// Stored domains come first, followed by stored applications. A null stored list counts as
        /// empty, and any Type other than BypassVpn reads the routed lists.
        /// </summary>
        private IEnumerable<SplitTunnelingSelectionItem> LoadStoredItems(Action<SplitTunnelingSelectionItem> onDelete)
        {
            if (Type == SplitTunnelingSelectionType.BypassVpn)
            {
                return (userSettingsService.ExcludedDomainsList.Value ?? Array.Empty<ExcludedDomain>()).Select(x => new SplitTunnelingSelectionItem(x, onDelete))
                    .Concat((userSettingsService.ExcludedProcessesList.Value ?? Array.Empty<ExcludedProcess>()).Select(x => new SplitTunnelingSelectionItem(x, onDelete)))
                    .ToList();
            }

            return (userSettingsService.RoutedDomainsList.Value ?? Array.Empty<RoutedDomain>()).Select(x => new SplitTunnelingSelectionItem(x, onDelete))
                .Concat((userSettingsService.RoutedProcessesList.Value ?? Array.Empty<RoutedProcess>()).Select(x => new SplitTunnelingSelectionItem(x, onDelete)))
                .ToList();
        }

        /// <summary>
        /// A blank or whitespace search shows every row. Otherwise Name must contain the text,
        /// ignoring case under the current culture: "EXAM" matches "example.com". A null Name never
        /// matches a non-blank search.
        /// </summary>
        private bool FilterItem(object item) =>
            string.IsNullOrWhiteSpace(SearchText)
            || (((SplitTunnelingSelectionItem)item).Name ?? string.Empty).Contains(SearchText, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Tracks the click, then opens AddDomainDialog with the list type and AddDomain as the
        /// callback that receives the result.
        /// </summary>
        private void AddItem(UIEventDescription description)
        {
            TrackUIClickEvent(description);

            var parameters = new Prism.Regions.NavigationParameters
            {
                { SplitTunnelingParameters.Type, Type },
                { SplitTunnelingParameters.Action, new Action<UIEventDescription>(AddDomain) },
            };

            DialogService.Show<AddDomainDialog>(parameters);
        }

        private void AddDomain(UIEventDescription description)
        {
            // AddDomainDialogViewModel hands the checked domain as the description's parameter.
            if (description.Parameter is not string domain || string.IsNullOrEmpty(domain))
            {
                // A missing, non-string or empty parameter adds nothing, and the user is not told.
                return;
            }

            // Duplicate domains are rejected ignoring case.
            if (SelectedItems.Any(x => x.Type == SplitTunnelingSelectionItemType.Domain && string.Equals(x.Name, domain, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // A new domain starts enabled, with Key and Name set to the same text. For example,
            // with "example.com" already listed, "Example.COM" is rejected above. The entry
            // reaches the settings only when ApplyChanges runs.
            SelectedItems.Add(new SplitTunnelingSelectionItem(true, OnDelete)
            {
                Name = domain,
                Key = domain,
                Type = SplitTunnelingSelectionItemType.Domain
            });
        }

        /// <summary>
        /// Every loaded or added item gets this callback as its delete action.
        /// </summary>
        private void OnDelete(SplitTunnelingSelectionItem item)
        {
            if (item.Type == SplitTunnelingSelectionItemType.Domain)
            {
                // Domains need confirmation before removal; applications are removed at once.
                var parameters = new Prism.Regions.NavigationParameters
                {
                    { "Domain", item.Name },
                    { "Action", new Action<UIEventDescription>(_ => SelectedItems.Remove(item)) },
                };

                // Removal is deferred to the dialog's "Action" callback, which ignores its
                // argument. If that callback is never called, the item stays.
                DialogService.Show<DeleteDomainDialog>(parameters);
                return;
            }

            // This removes the entry from the collection only; the stored settings change when
            // ApplyChanges runs.
            SelectedItems.Remove(item);
        }
    }
}
