/*
 * Code-behind that stores a Unity-injected view model as DataContext for XAML bindings.
 */
using TouchVPN.ViewModel.Control;
using Unity;

namespace TouchVPN.Control;

/// <summary>
///     Логика взаимодействия для VirtualLocation.xaml
/// </summary>
public partial class VirtualLocation
{
    public VirtualLocation()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Dependency makes Unity set this property when it resolves the control.
    /// </summary>
    [Dependency]
    public VirtualLocationViewModel VirtualLocationViewModel
    {
        get => DataContext as VirtualLocationViewModel;
        set => DataContext = value;
    }
}
