using Prism.Mvvm;

namespace TouchVPN.ViewModel.Screen
{
    /// <summary>
    /// View model of the About screen, which shows no data of its own.
    /// </summary>
    public class AboutScreenViewModel : BindableBase
    {
    }
}
