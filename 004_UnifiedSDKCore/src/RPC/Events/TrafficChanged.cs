/*
 * Timestamped event with two 64-bit counters, Rx and Tx.
 */
using System;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public class TrafficChanged : EventMessage
	{
		public long Rx { get; set; }
		public long Tx { get; set; }
	}
}
