/*
 * Names and description of a service, all settable and possibly null.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public class ServiceConfiguration
    {
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string Description { get; set; }
    }
}
