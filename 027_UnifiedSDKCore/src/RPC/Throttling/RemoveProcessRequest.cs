/*
 * XML request body, rooted at RemoveProcesses, that names a single process string.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
	[Serializable]
	[XmlRoot("RemoveProcesses")]
	public class RemoveProcessRequest
	{
		public string Process { get; set; }
	}
}
