/*
 * Mutable record of one VPN connection attempt: identifiers, timing, node, credentials and traffic
 * counters. VirtualLocation, PartnerToken and Protocol are derived on each read, so VpnNode or
 * Credentials must be set first.
 */
using System;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace Mystique.Vpn
{
	public class VpnConnectionInfo
	{
		public string AccessToken { get; set; }

		public Guid ConnectionAttemptId { get; set; }

		public Guid ParentConnectionAttemptId { get; set; }

		public DateTime ConnectionAttemptTime { get; set; }

		public VpnNode VpnNode { get; set; }

		public string VirtualLocation
		{
			get
			{
				if (!string.IsNullOrEmpty(VpnNode.ServerRepresentation))
				{
					return VpnNode.ServerRepresentation;
				}

				// Used when the node's server representation is null or empty.
				return "OPT";
			}
		}

		public string PartnerCarrierId { get; set; }

		public Credentials Credentials { get; set; }

		public string PartnerToken
		{
			get { return Credentials.UserPassword; }
		}

		public Protocol Protocol
		{
			get { return Credentials.Protocol; }
		}

		public long BytesSent { get; set; }

		public long BytesReceived { get; set; }
	}
}
