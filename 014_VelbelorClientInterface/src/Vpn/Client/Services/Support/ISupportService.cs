// Written for the callers in 014 (no file held it): mail to support, and the address of the live chat.
namespace Vpn.Client.Services.Support
{
    public interface ISupportService
    {
        void SendEmail();

        SupportChatConfig QuerySupportChatConfig();
    }
}
