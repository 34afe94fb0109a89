// Written for the callers in 014 (no file held this view): shows UpdateWallViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class UpdateWallView : UserControl
    {
        public UpdateWallView()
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
