// Written for the callers in 014 (no file held this view): shows OnboardingViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class OnboardingView : UserControl
    {
        public OnboardingView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal OnboardingViewModel ViewModel
        {
            get => (OnboardingViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
