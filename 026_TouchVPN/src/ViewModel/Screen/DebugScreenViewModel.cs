using Prism.Mvvm;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model of the Debug screen, which shows no data of its own.
    /// </summary>
    public class DebugScreenViewModel : BindableBase
    {
    }
}
