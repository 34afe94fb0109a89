using Prism.Mvvm;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model of the Support screen, which shows no data of its own.
    /// </summary>
    public class SupportScreenViewModel : BindableBase
    {
    }
}
