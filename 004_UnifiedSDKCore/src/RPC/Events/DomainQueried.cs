/*
 * Event payload listing domain names; the list starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public class DomainQueried
	{
		public List<string> DomainList { get; set; } = new List<string>();
	}
}
