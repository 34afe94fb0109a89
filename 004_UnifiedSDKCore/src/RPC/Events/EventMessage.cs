/*
 * Base for timestamped events: the initializer sets TimeStamp to the UTC time at construction.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public abstract class EventMessage
	{
		public DateTime TimeStamp { get; set; } = DateTime.UtcNow;
	}
}
