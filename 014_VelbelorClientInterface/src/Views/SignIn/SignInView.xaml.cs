/*
 * Code-behind for the sign-in view; it loads its markup, and Unity assigns the sign-in view model
 * as DataContext through the injected property.
 */
using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.SignIn;
using Unity;

namespace Velbelor.Client.Interface.Views.SignIn
{
    public partial class SignInView
    {
        [Dependency]
        internal SignInViewModel ViewModel
        {
            get => (SignInViewModel)DataContext;
            set => DataContext = value;
        }

        public SignInView()
        {
            this.InitializeComponent();
        }
    }
}
