/*
 * Request body for adding processes to a speed limit by id, serialized as XML with each process
 * string written as a Process element.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace UnifiedSDK.Core.RPC.Throttling
{
	[Serializable]
	[XmlRoot("AddProcesses")]
	public class AddProcessesRequest
	{
		public int LimitId { get; set; }

		[XmlArrayItem("Process")]
		public System.Collections.Generic.List<string> Processes { get; set; }

		public AddProcessesRequest()
		{
			// Starts with an empty list, so callers can add entries without a null check.
			Processes = new System.Collections.Generic.List<string>();
		}
	}
}
