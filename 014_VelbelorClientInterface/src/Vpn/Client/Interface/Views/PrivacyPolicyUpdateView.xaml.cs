// Written for the callers in 014 (no file held this view): shows PrivacyPolicyUpdateViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;

namespace Vpn.Client.Interface.Views
{
    public partial class PrivacyPolicyUpdateView : UserControl
    {
        public PrivacyPolicyUpdateView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal PrivacyPolicyUpdateViewModel ViewModel
        {
            get => (PrivacyPolicyUpdateViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
