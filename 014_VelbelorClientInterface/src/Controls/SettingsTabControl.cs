// Written for SettingsTabView.xaml (no file held it): the settings tabs (a Prism region); a change of
// tab is reported to the view model (ISettingsTabViewModel.OnTabItemChanged), which tracks it and
// tells the tabs' view models they were left or shown.
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Settings;

namespace Velbelor.Client.Interface.Controls
{
    public class SettingsTabControl : TabControl
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (DataContext is ISettingsTabViewModel viewModel)
            {
                viewModel.OnTabItemChanged(e.RemovedItems, e.AddedItems);
            }
        }
    }
}
