namespace UnifiedSDK.Core.RPC.SdkSettings
{
    using System;

    /// <summary>
    /// Response for a is reconnection enable request.
    /// </summary>
    [Serializable]
    public class IsReconnectionEnabledResponse : MethodResponse
    {
        private bool isReconnectionEnabled;

        /// <summary>
        /// The parameterless constructor is available for deserializers.
        /// </summary>
        public IsReconnectionEnabledResponse()
        {
        }

        /// <summary>
        /// This wraps a general response; IsReconnectionEnabled stays false until it is set, so
        /// false alone does not show that a value was received.
        /// </summary>
        public IsReconnectionEnabledResponse(MethodResponse response) : base(response)
        {
        }

        /// <summary>
        /// <para>If reconnection is enabled.</para>
        /// </summary>
        public bool IsReconnectionEnabled
        {
            get { return this.isReconnectionEnabled; }
            set { this.isReconnectionEnabled = value; }
        }
    }
}
