/*
 * Holds the text of one fetched remote configuration.
 */
namespace UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService
{
    public record RemoteConfiguration(string Configuration);
}
