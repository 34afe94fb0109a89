using System;
using System.Net.Sockets;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Model.Exceptions
{
    /// <summary>
    /// A request that did not get an HTTP answer; Metadata tells where it went, how long it took
    /// and the socket error, if any.
    /// </summary>
    [Serializable]
    public class BackendApiRequestException : Exception
    {
        public BackendApiRequestException(HttpMetadata metadata, Exception innerException)
            : base($"Request to {metadata?.RequestUri} failed: {innerException?.Message}", innerException)
        {
            Metadata = metadata;
        }

        public HttpMetadata Metadata { get; }

        /// <summary>
        /// A timed-out request gives Timeout, a socket timeout ConnectionTimeout, any other socket
        /// error NotResponding; the rest is a TransportError.
        /// </summary>
        internal ResponseResult ToResponseResult()
        {
            if (InnerException is OperationCanceledException or TimeoutException)
                return ResponseResult.Timeout;

            switch (Metadata?.SocketCode)
            {
                case null:
                case SocketError.Success:
                    return ResponseResult.TransportError;
                case SocketError.TimedOut:
                    return ResponseResult.ConnectionTimeout;
                default:
                    return ResponseResult.NotResponding;
            }
        }
    }
}
