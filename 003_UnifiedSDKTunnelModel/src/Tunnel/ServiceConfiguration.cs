/*
 * Holds optional short name, long name and description strings for a service.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public class ServiceConfiguration
    {
        public string? ShortName { get; set; }

        public string? LongName { get; set; }

        public string? Description { get; set; }
    }
}
