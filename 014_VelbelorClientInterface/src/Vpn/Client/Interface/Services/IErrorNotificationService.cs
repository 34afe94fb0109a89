// Written for the callers in 014 (no file held it): the notices of connection and adapter errors.
namespace Vpn.Client.Interface.Services
{
    public interface IErrorNotificationService
    {
        void ShowNoInternetConnectionError();

        void ShowAdapterBusyError();

        void ShowAdapterDisabledError();

        void ShowAdapterRemovedError();

        void ShowHardwareDisabledError();

        void ShowAdapterError();

        void ShowIpCollisionError();

        void ShowLocationUnavailableError();

        void ShowProtocolSettingsError();

        void ShowCantConnect();

        void ShowTrafficExceeded();
    }
}
