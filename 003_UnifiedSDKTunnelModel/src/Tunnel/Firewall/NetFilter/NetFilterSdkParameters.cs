/*
 * Holds the driver name and a handler thread count fixed at zero.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  internal sealed class NetFilterSdkParameters
  {
    public string? DriverName { get; set; }

    public uint HandlerThreads => 0;
  }
}
