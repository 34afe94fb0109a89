/*
 * Hosts the settings tabs. Initialize resolves four settings views from the container and adds
 * them to the region named by TabRegionKey, so it must run before any navigation, which reads that
 * region. On navigation in, the SelectedSettingsTab parameter picks the view to activate:
 * "Protocols" and "Split Tunneling" match case-insensitively, and any other value, including null,
 * falls back to General. Navigating away deactivates every active view in the region.
 * OnTabItemChanged passes tab switches on to the child view models' navigation callbacks and
 * records a click event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using Foundation.Annotations;
using Prism.Ioc;
using Prism.Regions;
using Vpn.Client.Infrastructure;
using Vpn.Client.Interface.Tracking;
using Velbelor.Client.Interface.Views.Settings;

namespace Velbelor.Client.Interface.ViewModels.Settings
{
    internal sealed class SettingsTabViewModel : VelbelorViewModelBase, ISettingsTabViewModel
    {
        public const string TabRegionKey = @"SettingsTabRegion";

        public const string SelectedTabKey = @"SelectedSettingsTab";

        private readonly IContainerProvider _container;

        private readonly IRegionManager _regionManager;

        private GeneralSettingsView _general;

        private AdvancedSettingsView _advanced;

        private ProtocolsView _protocols;

        private SplitTunnelingView _splitTunneling;

        public SettingsTabViewModel([NotNull] IContainerProvider container, [NotNull] IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        public GeneralSettingsView General { get => _general; internal set => _general = value; }

        public AdvancedSettingsView Advanced { get => _advanced; internal set => _advanced = value; }

        public ProtocolsView Protocols { get => _protocols; internal set => _protocols = value; }

        public SplitTunnelingView SplitTunneling { get => _splitTunneling; internal set => _splitTunneling = value; }

        public override void Initialize()
        {
            base.Initialize();

            General = _container.Resolve<GeneralSettingsView>();
            Advanced = _container.Resolve<AdvancedSettingsView>();
            Protocols = _container.Resolve<ProtocolsView>();
            SplitTunneling = _container.Resolve<SplitTunnelingView>();

            // This needs a region registered under TabRegionKey; Initialize and both navigation
            // methods look it up by that key.
            var region = _regionManager.Regions[TabRegionKey];
            region.Add(General);
            region.Add(Advanced);
            region.Add(Protocols);
            region.Add(SplitTunneling);
        }

        public override void OnNavigatedTo([NotNull] NavigationContext navigationContext)
        {
            global::Foundation.Annotations.Check.NotNull(navigationContext, "navigationContext");

            base.OnNavigatedTo(navigationContext);

            // The parameter value is cast directly to string, then stored in Notes, which also
            // becomes the tracking label at the end.
            Notes = (string)navigationContext.Parameters[SelectedTabKey];

            var region = _regionManager.Regions[TabRegionKey];
            var active = region.ActiveViews;
            if (string.Equals(Notes, "Protocols", StringComparison.OrdinalIgnoreCase))
            {
                // A view that is already active has its view model's OnNavigatedTo called with a
                // null context, so those view models must accept null.
                if (active.Contains(Protocols))
                    Protocols.ViewModel.OnNavigatedTo(null);

                region.Activate(Protocols);
            }
            else if (string.Equals(Notes, "Split Tunneling", StringComparison.OrdinalIgnoreCase))
            {
                if (active.Contains(SplitTunneling))
                    SplitTunneling.ViewModel.OnNavigatedTo(null);

                region.Activate(SplitTunneling);
            }
            else
            {
                if (active.Contains(General))
                    General.ViewModel.OnNavigatedTo(null);

                region.Activate(General);
            }

            TrackUIViewEvent("TabRegion", Notes);
        }

        public override void OnNavigatedFrom([NotNull] NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            var region = _regionManager.Regions[TabRegionKey];

            // The active views are copied into a new list first, because Deactivate changes
            // ActiveViews while the loop runs over it.
            foreach (var view in new List<object>(region.ActiveViews))
                region.Deactivate(view);
        }

        /// <summary>
        /// Only the first removed and first added items are handled; items that are not
        /// UserControls, or whose DataContext is not an ISettingsTabItemViewModel, are ignored.
        /// </summary>
        public void OnTabItemChanged(IList removedViews, IList addedViews)
        {
            if (removedViews != null && removedViews.Count > 0)
            {
                var view = removedViews[0] as UserControl;
                if (view?.DataContext is ISettingsTabItemViewModel viewModel)
                    if (viewModel is INavigationAware navigationAware)
                        navigationAware.OnNavigatedFrom(null);
            }

            if (addedViews != null && addedViews.Count > 0)
            {
                var view = addedViews[0] as UserControl;
                if (view?.DataContext is ISettingsTabItemViewModel viewModel)
                {
                    // For example, the header "Split Tunneling" becomes "Tab_splittunneling" and
                    // is sent as the action "Settings_Tab_splittunneling".
                    var action = $"Tab_{viewModel.Header.Replace(" ", string.Empty).ToLowerInvariant()}";
                    TrackUIClickEvent(new UIEventDescription{ Action = $"Settings_{action}", Placement = "TabRegion" });

                    if (viewModel is INavigationAware navigationAware)
                        navigationAware.OnNavigatedTo(null);
                }
            }
        }
    }
}
