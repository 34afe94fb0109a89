// Written for the callers in 014 (no file held this view): shows FreeLocationsIntroductionViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class FreeLocationsIntroductionView : UserControl
    {
        public FreeLocationsIntroductionView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal FreeLocationsIntroductionViewModel ViewModel
        {
            get => (FreeLocationsIntroductionViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
