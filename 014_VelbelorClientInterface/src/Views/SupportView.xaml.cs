// Written for the callers in 014 (no file held this view): shows SupportViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class SupportView : UserControl
    {
        public SupportView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal SupportViewModel ViewModel
        {
            get => (SupportViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
