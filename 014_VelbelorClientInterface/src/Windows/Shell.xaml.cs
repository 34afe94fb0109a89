// Written for ShowMainWindowLaunchStrategy (no file held it): the main window. Its regions are the
// screens' (MainWindowPresentationRegion), the popups' and the alerts'; the window's Loaded,
// Activated and Closed run the view model's commands, which publish the main-window events. It holds
// the tray icon of the view model's NotifyIconViewModel: the image its NotifyIconSource names and the
// balloon notifications it raises.
using System;
using System.Windows;
using System.Windows.Media;
using Prism.Regions;
using Unity;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Dialogs;

namespace Velbelor.Client.Interface.Windows
{
    public partial class Shell : Window
    {
        public Shell(IRegionManager regionManager)
        {
            InitializeComponent();

            RegionManager.SetRegionManager(this, regionManager);
            RegionManager.SetRegionName(PresentationRegion, NavigationConsts.RegionNames.MainWindowPresentationRegion);
            RegionManager.SetRegionName(PopupRegion, RegionName.Popup);
            RegionManager.SetRegionName(AlertRegion, AlertService.AlertRegionName);

            Loaded += (sender, args) => ViewModel?.WindowLoadedCommand.Execute(null);
            Activated += (sender, args) => ViewModel?.WindowActivatedCommand.Execute(null);
            Closed += (sender, args) => ViewModel?.WindowClosedCommand.Execute(null);
        }

        [Dependency]
        public ShellViewModel ViewModel
        {
            get => (ShellViewModel)DataContext;
            set
            {
                DataContext = value;
                JoinTrayIcon(value.NotifyIconViewModel);
            }
        }

        private void JoinTrayIcon(NotifyIconViewModel tray)
        {
            TrayIcon.IconSource = (ImageSource)FindResource(tray.NotifyIconSource);
            tray.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(NotifyIconViewModel.NotifyIconSource))
                {
                    Dispatcher.BeginInvoke(new Action(() => TrayIcon.IconSource = (ImageSource)FindResource(tray.NotifyIconSource)));
                }
            };
            tray.ShowBalloonInteractionRequest.Raised += (sender, e) =>
            {
                TrayIcon.ShowNotification(e.Context.Title ?? string.Empty, e.Context.Content?.ToString() ?? string.Empty);
                e.Callback();
            };
        }
    }
}
