/*
 * XML request body, rooted at DefaultSpeedLimit, that carries decimal download and upload speed
 * values.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
	[Serializable]
	[XmlRoot("DefaultSpeedLimit")]
	public class DefaultSpeedLimitRequest
	{
		public decimal DownloadSpeed { get; set; }
		public decimal UploadSpeed { get; set; }
	}
}
