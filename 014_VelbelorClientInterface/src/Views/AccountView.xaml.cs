// Written for the callers in 014 (no file held this view): shows AccountViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class AccountView : UserControl
    {
        public AccountView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal AccountViewModel ViewModel
        {
            get => (AccountViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
