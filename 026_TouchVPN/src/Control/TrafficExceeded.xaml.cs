/*
 * Code-behind whose Unity-injected view model becomes the control's DataContext, the source for
 * its XAML bindings.
 */
using System.Windows.Controls;
using Unity;
using TouchVPN.ViewModel.Control;

namespace TouchVPN.Control;

/// <summary>
///     Логика взаимодействия для TrafficExceeded.xaml
/// </summary>
public partial class TrafficExceeded : UserControl
{
    public TrafficExceeded()
    {
        InitializeComponent();
    }

    [Dependency]
    public TrafficExceededViewModel TrafficExceededViewModel
    {
        // Returns null when DataContext is empty or holds another type.
        get => DataContext as TrafficExceededViewModel;
        set => DataContext = value;
    }
}
