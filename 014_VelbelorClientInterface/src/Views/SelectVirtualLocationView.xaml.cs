// Written for the callers in 014 (no file held this view): shows SelectVirtualLocationViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class SelectVirtualLocationView : UserControl
    {
        public SelectVirtualLocationView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal SelectVirtualLocationViewModel ViewModel
        {
            get => (SelectVirtualLocationViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
