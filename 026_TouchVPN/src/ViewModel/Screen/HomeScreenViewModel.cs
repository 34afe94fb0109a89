using Prism.Mvvm;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model of the Home screen, which shows no data of its own.
    /// </summary>
    public class HomeScreenViewModel : BindableBase
    {
    }
}
