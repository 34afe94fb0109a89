/*
 * Gives every screen four navigation commands for home, account, support and settings. Each read
 * of a command property returns a new DelegateCommand that takes the click's event description.
 * Each handler records a screen view for the target view, logs the click, and then navigates. The
 * handlers are virtual so screens can replace one.
 */
namespace Velbelor.Client.Interface.ViewModels;

using System.Windows.Input;

using Velbelor.Client.Interface.Views;

using Prism.Commands;

using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels.Promotions;

internal abstract class VelbelorViewModelBase : PromotionViewModelBase
{
    public ICommand HomeCommand => new DelegateCommand<UIEventDescription>(this.Home);

    public ICommand AccountCommand => new DelegateCommand<UIEventDescription>(this.Account);

    public ICommand SupportCommand => new DelegateCommand<UIEventDescription>(this.Support);

    public ICommand SettingsCommand => new DelegateCommand<UIEventDescription>(this.Settings);

    protected virtual void Home(UIEventDescription description)
    {
        // The screen view is recorded before navigation starts, so it is logged even if navigation
        // fails.
        this.AnalyticsService.ScreenView(nameof(MainView));
        this.TrackUIClickEvent(description);
        // An empty string is passed as the navigation argument.
        this.NavigateTo<MainView>(string.Empty);
    }

    protected virtual void Account(UIEventDescription description)
    {
        this.AnalyticsService.ScreenView(nameof(AccountView));
        this.TrackUIClickEvent(description);
        this.NavigateTo<AccountView>(string.Empty);
    }

    protected virtual void Support(UIEventDescription description)
    {
        this.AnalyticsService.ScreenView(nameof(SupportView));
        this.TrackUIClickEvent(description);
        this.NavigateTo<SupportView>(string.Empty);
    }

    protected virtual void Settings(UIEventDescription description)
    {
        // Both the screen name and the navigation target come from the Settings namespace, which
        // separates the view type from the Settings handler in this class.
        this.AnalyticsService.ScreenView(nameof(Views.Settings.SettingsTabView));
        this.TrackUIClickEvent(description);
        this.NavigateTo<Velbelor.Client.Interface.Views.Settings.SettingsTabView>(string.Empty);
    }
}
