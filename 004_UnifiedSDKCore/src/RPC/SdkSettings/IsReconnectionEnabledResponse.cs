/*
 * MethodResponse subtype that adds the reconnection flag. The second constructor builds it from an
 * existing MethodResponse, and the flag stays false until it is set.
 */
using System;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
  [Serializable]
  public class IsReconnectionEnabledResponse : MethodResponse
  {
    public IsReconnectionEnabledResponse()
    {
    }

    public IsReconnectionEnabledResponse(MethodResponse response) : base(response)
    {
    }

    public bool IsReconnectionEnabled { get; set; }
  }
}
