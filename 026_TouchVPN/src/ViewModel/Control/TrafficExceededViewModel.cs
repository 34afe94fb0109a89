using Prism.Mvvm;

namespace TouchVPN.ViewModel.Control
{
    /// <summary>
    /// View model of the TrafficExceeded control, which shows no data of its own.
    /// </summary>
    public class TrafficExceededViewModel : BindableBase
    {
    }
}
