/*
 * Holds one incoming event-channel request, serialized under the XML root Events or as JSON, with
 * a handshake or a confirmation member. The IItem Assign method fills it by member name, and null
 * members are left out of JSON output.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC
{
    [Serializable]
    [XmlRoot("Events", Namespace = "http://rpschema.example/RPSchema.xsd")]
    public sealed class EventRequest : global::UnifiedSDK.Core.RPC.IItem
    {
        private global::UnifiedSDK.Core.RPC.EmptyRequest _handshake;
        private global::UnifiedSDK.Core.RPC.Events.ConfirmRequest _confirm;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.EmptyRequest Handshake
        {
            get => _handshake;
            set => _handshake = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public global::UnifiedSDK.Core.RPC.Events.ConfirmRequest Confirm
        {
            get => _confirm;
            set => _confirm = value;
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive member name. The as cast yields null for a value
        /// of the wrong type, so a mismatch clears the property instead of throwing. An unknown
        /// name, including a differently cased one such as handshake, throws ArgumentException.
        /// </summary>
        void global::UnifiedSDK.Core.RPC.IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "Handshake":
                    Handshake = value as global::UnifiedSDK.Core.RPC.EmptyRequest;
                    return;
                case "Confirm":
                    Confirm = value as global::UnifiedSDK.Core.RPC.Events.ConfirmRequest;
                    return;
                default:
                    throw new ArgumentException("Unexpected request type: " + name, "value");
            }
        }
    }
}
