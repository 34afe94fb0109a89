using Prism.Mvvm;

namespace TouchVPN.ViewModel.Control
{
    /// <summary>
    /// View model of the VirtualLocation control, which shows no data of its own.
    /// </summary>
    public class VirtualLocationViewModel : BindableBase
    {
    }
}
