/*
 * Code-behind for the protocols settings view; its base type comes from the XAML, and Unity's
 * property injection assigns the view model as DataContext.
 */
using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public partial class ProtocolsView
    {
        [Dependency]
        internal ProtocolsViewModel ViewModel
        {
            get => (ProtocolsViewModel)DataContext;
            set => DataContext = value;
        }

        public ProtocolsView()
        {
            this.InitializeComponent();
        }
    }
}
