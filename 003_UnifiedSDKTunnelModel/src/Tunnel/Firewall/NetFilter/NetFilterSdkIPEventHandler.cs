/*
 * Receives raw IP packet callbacks from the NetFilter driver and wraps each one in a parameters
 * object for the IP events mediator. Afterwards it hands the packet back to the service unless a
 * listener changed its Action. Exceptions from wrapping or from listeners are swallowed, so the
 * driver callback always returns normally.
 */
using System;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  internal sealed class NetFilterSdkIPEventHandler : NF_IPEventHandler
  {
    private readonly NetFilterSdkService netFilterSdkService;
    private readonly IIPEventsInternal eventsMediator;

    public NetFilterSdkIPEventHandler(
      NetFilterSdkService netFilterSdkService,
      IIPEventsInternal eventsMediator) => (this.netFilterSdkService, this.eventsMediator) = (netFilterSdkService, eventsMediator);

    public void ipReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
    {
      NetFilterSdkIPEventParameters? parameters = null;
      try
      {
        parameters = new NetFilterSdkIPEventParameters(buf, len, ref ipOptions);
        eventsMediator.OnIPReceive(parameters);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
      finally
      {
        // The packet is passed on if wrapping failed (parameters is null) or if Action is still
        // the default Post. Any other Action means this handler does not forward it, even when the
        // listener threw afterwards.
        if (parameters == null || parameters.Action == PacketAction.Post)
        {
          netFilterSdkService.IPPostReceive(buf, len, ipOptions);
        }
      }
    }

    public void ipSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
    {
      NetFilterSdkIPEventParameters? parameters = null;
      try
      {
        parameters = new NetFilterSdkIPEventParameters(buf, len, ref ipOptions);
        eventsMediator.OnIPSend(parameters);
      }
      catch (Exception)
      {
        // do not propagate this exception out from this handler
      }
      finally
      {
        if (parameters == null || parameters.Action == PacketAction.Post)
        {
          // The send path mirrors ipReceive but forwards through IPPostSend.
          netFilterSdkService.IPPostSend(buf, len, ipOptions);
        }
      }
    }
  }
}
