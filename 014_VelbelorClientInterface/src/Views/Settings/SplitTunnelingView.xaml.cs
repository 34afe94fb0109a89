/*
 * Code-behind for the split tunneling settings view, whose view model Unity injects by property
 * after construction and stores as the DataContext.
 */
using System.Windows.Markup;
using Velbelor.Client.Interface.ViewModels.Settings;
using Unity;

namespace Velbelor.Client.Interface.Views.Settings
{
    public partial class SplitTunnelingView
    {
        [Dependency]
        internal SplitTunnelingViewModel ViewModel
        {
            get => (SplitTunnelingViewModel)DataContext;
            set => DataContext = value;
        }

        public SplitTunnelingView()
        {
            this.InitializeComponent();
        }
    }
}
