// Written for the callers in 014 (no file held this view): shows LinkingViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.SignIn;
using Unity;

namespace Velbelor.Client.Interface.Views.SignIn
{
    public partial class LinkingView : UserControl
    {
        public LinkingView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal LinkingViewModel ViewModel
        {
            get => (LinkingViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
