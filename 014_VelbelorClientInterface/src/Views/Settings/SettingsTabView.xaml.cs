/*
 * Hosts the settings tabs: the constructor wires a Prism region onto the tab control so views
 * registered under the view model's region key appear as tabs, and Unity injects the view model.
 */
using System.Windows;
using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Prism.Regions;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public sealed partial class SettingsTabView
    {
        private readonly IRegionManager _regionManager;

        [Dependency]
        internal SettingsTabViewModel ViewModel
        {
            get => (SettingsTabViewModel)DataContext;
            set => DataContext = value;
        }

        public SettingsTabView(IRegionManager regionManager)
        {
            // This must run first, since SettingsTabControl is created by the markup.
            this.InitializeComponent();

            _regionManager = regionManager;
            RegionManager.SetRegionManager(SettingsTabControl, _regionManager);
            RegionManager.SetRegionName(SettingsTabControl, SettingsTabViewModel.TabRegionKey);
        }
    }
}
