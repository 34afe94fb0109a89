/*
 * Event whose JSON form has an "event" key fixed to fireshield_error and a "params" key holding
 * the FireshieldError. EventName has no setter, so its value never changes.
 */
using System;
using Newtonsoft.Json;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public class FireshieldErrorOccurred : EventMessage
	{
		[System.Xml.Serialization.XmlElement(ElementName = "event")]
		[JsonProperty("event")]
		public string EventName => "fireshield_error";

		[System.Xml.Serialization.XmlElement(ElementName = "params")]
		[JsonProperty("params")]
		public FireshieldError FireshieldError { get; set; }
	}
}
