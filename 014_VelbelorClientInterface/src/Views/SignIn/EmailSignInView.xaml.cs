// Written for the callers in 014 (no file held this view): shows EmailSignInViewModel.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.SignIn;
using Unity;

namespace Velbelor.Client.Interface.Views.SignIn
{
    public partial class EmailSignInView : UserControl
    {
        public EmailSignInView()
        {
            InitializeComponent();
        }

        [Dependency]
        internal EmailSignInViewModel ViewModel
        {
            get => (EmailSignInViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
