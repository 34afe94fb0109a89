// Written for the callers in 014 (no file held this view): shows UpdateWallViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Vpn.Client.Interface.Views
{
    public partial class LocalUpdateWallView : UserControl
    {
        public LocalUpdateWallView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal UpdateWallViewModel ViewModel
        {
            get => (UpdateWallViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
