using Prism.Commands;
using Prism.Mvvm;
using MystiqueNavigation = Mystique.Navigation;
using System.Windows.Input;
using TouchVPN.Screen;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model that provides supporting logic for personal data agreement view
    /// </summary>
    public class PersonalDataAgreementScreenViewModel : BindableBase
    {
        private readonly MystiqueNavigation.INavigationService navigationService;

        private ICommand navigateToHomeScreenCommand;

        /// <summary>
        /// Constructor of personal data agreement screen view model
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        public PersonalDataAgreementScreenViewModel(MystiqueNavigation.INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        /// <summary>
        /// Command that activates when user hits "back" button and performs the appropriate logic.
        /// </summary>
        public ICommand NavigateToHomeScreenCommand
        {
            get
            {
                // The command is created on first read and cached, so every binding gets the same
                // instance.
                return navigateToHomeScreenCommand ?? (navigateToHomeScreenCommand = new DelegateCommand(() =>
                {
                    // The shell is switched to the main screen before the home screen is shown in
                    // the main region.
                    navigationService.NavigateShellRegion<MainScreen>();
                    navigationService.NavigateMainRegion<HomeScreen>();
                }));
            }
        }
    }
}
