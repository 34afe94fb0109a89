using System;

namespace UnifiedSDK.Core.RPC
{
    /// <summary>
    /// Reply of a call the service forwards to the backend; Metadata carries the backend's request
    /// id, status code, address and duration.
    /// </summary>
    [Serializable]
    public class BackendResponse : MethodResponse
    {
        public BackendResponse()
        {
        }

        public BackendResponse(MethodResponse response) : base(response)
        {
        }

        public BackendMetadata Metadata { get; set; }
    }
}
