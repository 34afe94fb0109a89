/*
 * XML request body, rooted at ClearSpeedLimit, that names one speed limit by its integer id.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
	[Serializable]
	[XmlRoot("ClearSpeedLimit")]
	public class ClearSpeedLimitRequest
	{
		public int SpeedLimitId { get; set; }
	}
}
