// Written for the callers in 014 (no file held it): records which screen the user sees.
namespace Vpn.Client.Services.Analytics
{
    public interface IAnalyticsService
    {
        void ScreenView(string screenName);
    }
}
