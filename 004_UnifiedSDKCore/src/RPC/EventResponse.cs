/*
 * One message read from the event pipe. Each non-null member carries one kind of event, and null
 * members are omitted from the JSON. EventPipeClient raises a .NET event for the members it
 * handles and echoes EventId back in its confirmation.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.RPC
{
    [Serializable()]
    [XmlRoot("Events", Namespace = "http://vendor.example/RPSchema.xsd")]
    public class EventResponse
    {
        /// <summary>
        /// A fresh upper-case GUID gives an instance built in code an identifier. When JSON is
        /// deserialized, an EventId present in the text replaces it.
        /// </summary>
        public EventResponse()
        {
            this.EventId = Guid.NewGuid().ToString().ToUpperInvariant();
        }

        public string EventId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse Handshake { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public StateChanged StateChanged { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ErrorOccurred ErrorOccurred { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TrafficChanged TrafficChanged { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ProcessExited ProcessExited { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ProcessExited HydraProcessExiting { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Socket HydraSocketCreated { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Socket HydraSocketClosed { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DomainQueried DomainQueried { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public FireshieldErrorOccurred FireshieldErrorOccurred { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FireshieldActionReceived { get; set; }
    }
}
