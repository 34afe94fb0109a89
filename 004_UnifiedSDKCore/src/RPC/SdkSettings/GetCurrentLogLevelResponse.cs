/*
 * MethodResponse subtype that adds the current LogLevel. The second constructor builds it from an
 * existing MethodResponse through the base constructor, and LogLevel keeps its enum default until
 * it is set.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
  [Serializable]
  public class GetCurrentLogLevelResponse : MethodResponse
  {
    public GetCurrentLogLevelResponse()
    {
    }

    public GetCurrentLogLevelResponse(MethodResponse response) : base(response)
    {
    }

    public LogLevel LogLevel { get; set; }
  }
}
