// Written for the callers in 014 (no file held this view): shows SelectVirtualLocationViewModel.
// A location row hands its location to the view model's commands as the event's parameter.
using System.Windows;
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels;
using Unity;
using Vpn.Client.Interface.Tracking;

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

        private void OnLocationClick(object sender, RoutedEventArgs e) =>
            ViewModel.SelectVirtualLocationCommand.Execute(CreateDescription(sender, "SelectLocation"));

        private void OnFreeLocationClick(object sender, RoutedEventArgs e) =>
            ViewModel.SelectFreeVirtualLocationCommand.Execute(CreateDescription(sender, "SelectFreeLocation"));

        private static UIEventDescription CreateDescription(object sender, string action) =>
            new UIEventDescription
            {
                Action = action,
                Placement = nameof(SelectVirtualLocationView),
                Parameter = ((FrameworkElement)sender).DataContext,
            };
    }
}
