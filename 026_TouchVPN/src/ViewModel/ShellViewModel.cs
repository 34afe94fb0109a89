using System.Windows;
using System.Windows.Input;
using Mystique.Navigation;
using Prism.Commands;
using Prism.Mvvm;
using TouchVPN.Control;
using TouchVPN.Screen;

namespace TouchVPN.ViewModel
{
    /// <summary>
    /// The menu of MainScreen: the home and settings screens in the main region, the personal data
    /// agreement in the shell region, and the terms of service window.
    /// </summary>
    public class ShellViewModel : BindableBase
    {
        private readonly INavigationService navigationService;

        public ShellViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public ICommand HomeCommand => new DelegateCommand(() => navigationService.NavigateMainRegion<HomeScreen>());

        public ICommand SettingsCommand => new DelegateCommand(() => navigationService.NavigateMainRegion<SettingsScreen>());

        public ICommand PersonalDataAgreementCommand => new DelegateCommand(() => navigationService.NavigateShellRegion<PersonalDataAgreementScreen>());

        public ICommand TermsOfServiceCommand => new DelegateCommand(() => new TermsOfService { Owner = Application.Current.MainWindow }.ShowDialog());
    }
}
