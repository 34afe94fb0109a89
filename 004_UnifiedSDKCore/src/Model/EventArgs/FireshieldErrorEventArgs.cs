using UnifiedSDK.Core.RPC.Events;
using System;

namespace UnifiedSDK.Core.Model.EventArgs
{
    /// <summary>
    /// Represents the arguments for the event which indicates an error has occurred in the service which the UI might not expect and indicating a problem with the service.
    /// </summary>
    [Serializable]
    public class FireshieldErrorEventArgs : System.EventArgs
    {
        private readonly string fireshieldErrorJson;

        /// <summary>
        /// Constructs the arguments for the event which indicates an error has occurred in the service related to the 'firewall' service.
        /// </summary>
        /// <param name="fireshieldError">The error details.</param>
        public FireshieldErrorEventArgs(FireshieldErrorOccurred fireshieldError)
        {
            // Serialized once here with JsonHelper settings, so enums appear as names, null
            // members are omitted, and later changes to fireshieldError are not reflected.
            this.fireshieldErrorJson = JsonHelper.SerializeObject(fireshieldError);
        }

        /// <summary>
        /// The JSON representation of the firewall error.
        /// </summary>
        public string FireshieldErrorJson => this.fireshieldErrorJson;
    }
}
