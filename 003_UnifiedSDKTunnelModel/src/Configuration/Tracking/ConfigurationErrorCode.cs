/*
 * Three outcome codes: success, server error or client error.
 */
namespace UnifiedSDK.Tunnel.Model.Configuration.Tracking
{
    public enum ConfigurationErrorCode
    {
        Success,
        ServerError,
        ClientError
    }
}
