using System;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Core.RPC.Fireshield;

/// <summary>
/// Represents the data returned by the <c>Fireshield.GetCurrentFireshieldConfig</c> method.
/// </summary>
[Serializable]
public class GetCurrentFireshieldConfigResponse : MethodResponse
{
    /// <summary>Creates a new instance of <see cref="GetCurrentFireshieldConfigResponse"/>.</summary>

    public GetCurrentFireshieldConfigResponse() : base() { }

    /// <summary>
    /// Builds the derived response from an existing MethodResponse through the base copy
    /// constructor; Configuration is left unset.
    /// </summary>
    public GetCurrentFireshieldConfigResponse(MethodResponse response) : base(response) { }

    /// <summary>The Drivers current Fireshield configuration.</summary>
    public string Configuration { get; set; }

}
