using UnifiedSDK.Core.RPC;
using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Exception type thrown by the SDK.
    /// </summary>
    [Serializable]
    public class SdkException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="response"></param>
        public SdkException(RootResponse response)
            : base(response.Error.Message)
        {
            // response.Error.Message is read in the base call, so a null response or Error throws
            // NullReferenceException before this body runs.
            this.Response = response;
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="innerException"></param>
        public SdkException(RootResponse response, Exception innerException)
            : base(response.Error.Message, innerException)
        {
            // Same rule as above: response and response.Error must be non-null.
            this.Response = response;
        }

        /// <summary>
        /// Response info.
        /// </summary>
        public RootResponse Response { get; }
    }
}
