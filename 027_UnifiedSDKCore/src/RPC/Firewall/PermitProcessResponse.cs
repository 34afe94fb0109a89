/*
 * Adds no members to MethodResponse; the separate type is what FirewallResponse.PermitProcess
 * requires.
 */
using System;

namespace UnifiedSDK.Core.RPC.Firewall
{
	[Serializable]
	public class PermitProcessResponse : MethodResponse
	{
		public PermitProcessResponse()
		{
		}

		public PermitProcessResponse(MethodResponse response)
			: base(response)
		{
		}
	}
}
