/*
 * Carries an event id under the XML root Confirm; the empty constructor lets serializers build it
 * before setting EventId.
 */
using System;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	[System.Xml.Serialization.XmlRoot("Confirm")]
	public class ConfirmRequest
	{
		public ConfirmRequest()
		{
		}

		public ConfirmRequest(string eventId)
		{
			EventId = eventId;
		}

		public string EventId { get; set; }
	}
}
