/*
 * Extends a MethodResponse with the kill switch state, false until set; the second constructor
 * hands an existing response to the base constructor.
 */
using System;

namespace UnifiedSDK.Core.RPC.Firewall
{
	[Serializable]
	public class GetKillSwitchStateResponse : MethodResponse
	{
		private bool isEnabled;

		public GetKillSwitchStateResponse()
		{
		}

		public GetKillSwitchStateResponse(MethodResponse response)
			: base(response)
		{
		}

		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				isEnabled = value;
			}
		}
	}
}
