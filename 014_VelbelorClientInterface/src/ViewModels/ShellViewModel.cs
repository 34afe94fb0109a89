/*
 * Backs the main window, turning window lifecycle commands into published aggregator events and
 * exposing the tray icon view model. The navigation service is resolved lazily in the loaded
 * handler rather than in the constructor. The debug-screen command depends on it, so it relies on
 * the window having loaded first. Each command is created on first access and cached in its field,
 * so bindings see one stable instance.
 */
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Diagnostics;
using Vpn.Client.Interface.Events.MainWindow;
using Foundation.Annotations;
using Foundation.Common.Debugging;
using Prism.Events;
using Prism.Ioc;
using Prism.Commands;
using Vpn.Client.Infrastructure;
using Vpn.Client.Infrastructure.Navigation;
using INavigationService = Vpn.Client.Infrastructure.Navigation.INavigationService;
using System.Windows.Input;
using IRegionManager = Prism.Regions.IRegionManager;
using Vpn.Client.Interface.Extensions;

namespace Velbelor.Client.Interface.ViewModels
{
    public sealed class ShellViewModel : ViewModelBase
    {
        #region Members
        private readonly IContainerProvider _containerProvider;
        private INavigationService _navigationService;
        private ICommand _windowActivatedCommand;
        private ICommand _windowClosedCommand;
        private ICommand _windowLoadedCommand;
        private ICommand _navigateToDebugScreenCommand;
        /// <summary>
        /// Assigned once from the constructor through the internal setter, after the null check.
        /// </summary>
        private NotifyIconViewModel _notifyIconViewModel;
        #endregion

        #region Constructors
        public ShellViewModel(IContainerProvider containerProvider, NotifyIconViewModel notifyIconViewModel)
        {
            _containerProvider = Check.NotNull(containerProvider, nameof(containerProvider));
            this.NotifyIconViewModel = Check.NotNull(notifyIconViewModel, nameof(notifyIconViewModel));
        }
        #endregion

        #region Properties

        public NotifyIconViewModel NotifyIconViewModel
        {
            get => _notifyIconViewModel;
            internal set => _notifyIconViewModel = value;
        }

        #endregion

        #region Commands

        /// <summary>
        /// The null-coalescing assignment creates the command on the first get and reuses it
        /// afterwards.
        /// </summary>
        public ICommand WindowActivatedCommand => _windowActivatedCommand ?? (_windowActivatedCommand = new DelegateCommand(MainWindowActivated));

        public ICommand WindowClosedCommand => _windowClosedCommand ?? (_windowClosedCommand = new DelegateCommand(MainWindowClosed));

        public ICommand WindowLoadedCommand => _windowLoadedCommand ?? (_windowLoadedCommand = new DelegateCommand(MainWindowLoaded));


        public ICommand NavigateToDebugScreenCommand => _navigateToDebugScreenCommand ?? (_navigateToDebugScreenCommand = new DelegateCommand(NavigateToDebugScreen));

        #endregion

        #region Private methods

        private void MainWindowActivated()
        {
            EventAggregator.GetEvent<MainWindowActivatedEvent>().Publish();
        }

        /// <summary>
        /// Publication happens before the navigation service is resolved, so subscribers run before
        /// _navigationService is set.
        /// </summary>
        private void MainWindowLoaded()
        {
            // MainWindow is loaded already, notify all subscribers,
            // the ones that have been initialized already will handle it accordingly
            EventAggregator.GetEvent<MainWindowLoadedEvent>().Publish();
            _navigationService = _containerProvider.Resolve<INavigationService>();
        }

        private void MainWindowClosed()
        {
            EventAggregator.GetEvent<MainWindowClosedEvent>().Publish();
        }

        /// <summary>
        /// Does nothing unless the "EnableDebug" quirk is true. It uses _navigationService, which
        /// is only assigned in MainWindowLoaded.
        /// </summary>
        private void NavigateToDebugScreen()
        {
            var enableDebug = Quirks.Instance.Get<bool>("EnableDebug");
            if (enableDebug.Value)
            {
                _navigationService.NavigateTo<DebugView>();
            }
        }
        #endregion
    }
}
