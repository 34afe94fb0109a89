/*
 * Message the client writes to the event pipe: a handshake or a confirmation of a received event,
 * with null members left out of the JSON. EventPipeClient sends a Confirm carrying each event's
 * EventId.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.RPC
{
    [Serializable()]
    [XmlRoot("Events", Namespace = "http://vendor.example/RPSchema.xsd")]
    public sealed class EventRequest : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public EmptyRequest Handshake { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ConfirmRequest Confirm { get; set; }

        /// <summary>
        /// Sets a member by name. A value of the wrong type becomes null through the as cast, and
        /// an unknown name throws ArgumentException.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "Handshake": this.Handshake = value as EmptyRequest; break;
                case "Confirm": this.Confirm = value as ConfirmRequest; break;
                default: throw new ArgumentException("Unknown property name " + name, nameof(name));
            }
        }
    }
}
