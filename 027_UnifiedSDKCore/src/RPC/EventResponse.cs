/*
 * Carries one event-channel message: an identifier plus optional payload properties, serialized
 * under the XML root Events or as JSON. Each payload property is marked to be omitted from JSON
 * when null, so the JSON holds only the members a sender filled in. Some payload types serve more
 * than one property, so the receiver tells those events apart by property name rather than by
 * payload type.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC
{
    [Serializable]
    [XmlRoot("Events", Namespace = "http://rpschema.example/RPSchema.xsd")]
    public class EventResponse
    {
        private string _eventId;
        private global::UnifiedSDK.Core.RPC.MethodResponse _handshake;
        private global::UnifiedSDK.Core.RPC.Events.StateChanged _stateChanged;
        private global::UnifiedSDK.Core.RPC.Events.ErrorOccurred _errorOccurred;
        private global::UnifiedSDK.Core.RPC.Events.TrafficChanged _trafficChanged;
        private global::UnifiedSDK.Core.RPC.Events.ProcessExited _processExited;
        private global::UnifiedSDK.Core.RPC.Events.ProcessExited _hydraProcessExiting;
        private global::UnifiedSDK.Core.RPC.Events.HydraUnsafeBlockedResource _hydraUnsafeBlockedResource;
        private global::UnifiedSDK.Core.RPC.Events.HydraFireshieldDomainBlocked _hydraFireshieldDomainBlocked;
        private global::UnifiedSDK.Core.RPC.Events.Socket _hydraSocketCreated;
        private global::UnifiedSDK.Core.RPC.Events.Socket _hydraSocketClosed;
        private global::UnifiedSDK.Core.RPC.Events.DomainQueried _domainQueried;

        /// <summary>
        /// Every new instance gets a fresh identifier. When a serializer builds the object through
        /// this constructor and the payload carries EventId, the generated value is overwritten;
        /// otherwise it stays.
        /// </summary>
        public EventResponse()
        {
            // Guid.ToString() uses the hyphenated 8-4-4-4-12 hex form, so the result is 36
            // characters with the letters A to F in upper case.
            EventId = Guid.NewGuid().ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Unlike the payload members, EventId has no ignore-null attribute, so whether a null
        /// identifier is written follows the serializer settings.
        /// </summary>
        public string EventId
        {
            get => _eventId;
            set => _eventId = value;
        }

        /// <summary>
        /// Handshake reuses the MethodResponse type rather than an event payload type.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.MethodResponse Handshake
        {
            get => _handshake;
            set => _handshake = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.StateChanged StateChanged
        {
            get => _stateChanged;
            set => _stateChanged = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.ErrorOccurred ErrorOccurred
        {
            get => _errorOccurred;
            set => _errorOccurred = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.TrafficChanged TrafficChanged
        {
            get => _trafficChanged;
            set => _trafficChanged = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.ProcessExited ProcessExited
        {
            get => _processExited;
            set => _processExited = value;
        }

        /// <summary>
        /// Uses the same ProcessExited payload type as the ProcessExited property; only the
        /// property name separates the two events.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.ProcessExited HydraProcessExiting
        {
            get => _hydraProcessExiting;
            set => _hydraProcessExiting = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.HydraUnsafeBlockedResource HydraUnsafeBlockedResource
        {
            get => _hydraUnsafeBlockedResource;
            set => _hydraUnsafeBlockedResource = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.HydraFireshieldDomainBlocked HydraFireshieldDomainBlocked
        {
            get => _hydraFireshieldDomainBlocked;
            set => _hydraFireshieldDomainBlocked = value;
        }

        /// <summary>
        /// HydraSocketCreated and HydraSocketClosed share the Socket payload type and differ only
        /// by property name.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.Socket HydraSocketCreated
        {
            get => _hydraSocketCreated;
            set => _hydraSocketCreated = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.Socket HydraSocketClosed
        {
            get => _hydraSocketClosed;
            set => _hydraSocketClosed = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.DomainQueried DomainQueried
        {
            get => _domainQueried;
            set => _domainQueried = value;
        }
    }
}
