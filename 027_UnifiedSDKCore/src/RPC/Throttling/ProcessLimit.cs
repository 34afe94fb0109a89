/*
 * Pairs one process string with the integer id of a speed limit and declares no XML root name.
 */
using System;

namespace UnifiedSDK.Core.RPC.Throttling
{
	[Serializable]
	public class ProcessLimit
	{
		public int SpeedLimitId { get; set; }

		public string Process { get; set; }
	}
}
